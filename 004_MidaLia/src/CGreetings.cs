/*
 * Drives a greetings screen hosted in a WebBrowser control, and the SMS and e-mail runs that go
 * with it. Load runs once per instance. It builds one XML document with a section per greeting
 * category through xmlClientGreetingsList, transforms it with an XSL file, and rewires the page's
 * script calls to window.external. The per-category query methods each fill the shared
 * ClientSMSList template, split it on '~' and take their own segment. Each keeps its result in a
 * field until the matching Reset method clears it, and the *Html methods render those cached lists
 * through CustomersHtml. SendSMS sends the prepared lists after a credit check, and SendMails with
 * CreateMailingList fills tmpMailingList from the ClientGreetingsList template.
 */
namespace MidaLia
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Xsl;
    using CSms = GarbeZa.CSMS;
    using CSmsPackage = GarbeZa.CSmsPackage;
    using CMdb = EZdb.CMdb;
    using CInfoToken = EZMisc.CInfoToken;
    using XslFactory = CalvoNix.XslFactory;
    using CItem = EldeTro.CItem;
    using CSmsFriendlyLinkParams = EldeTro.CSmsFriendlyLinkParams;

    public class CGreetings
    {
        private WebBrowser _WebBrowser;
        private CMdb _mdb;
        private CSettings _Settings;
        private CInfoToken _Token;
        /// <summary>
        /// Holds the HTML written into the page. Load does all its work only while this is null, so
        /// once set, later Load calls change nothing on screen.
        /// </summary>
        private string _sInnerHTML;
        /// <summary>
        /// Item id read from the iDefaultItemId parameter during Load. It stays 0 for HQ stations,
        /// for stations outside the head-office condition, and when the parameter is empty.
        /// </summary>
        private short _iDefaultItemId = 0;
        /// <summary>
        /// Per-category result caches, one field per greeting type. Null means either not built yet
        /// or that the category was inactive. The query methods below fill these fields and the
        /// Reset methods clear them.
        /// </summary>
        private DataSet _Welcome = null;
        private DataSet _Byebye = null;
        private DataSet _Birthday = null;
        private DataSet _Spa = null;
        private DataSet _Anniversary = null;
        private DataSet _RoshHashana = null;
        private DataSet _Passover = null;
        private DataSet _FreeText = null;

        /// <summary>
        /// The token is copied from the settings once, here. XSL path lookups and CreateMailingList
        /// read this copy, while most other code reads _Settings.Token each time. A token replaced
        /// on the settings later is therefore seen by some paths and not by others.
        /// </summary>
        public CGreetings(WebBrowser a_WebBrowser, CMdb a_mdb, CSettings a_Settings)
        {
            this._WebBrowser = a_WebBrowser;
            this._mdb = a_mdb;
            this._Settings = a_Settings;
            this._Token = this._Settings.Token;
        }

        /// <summary>
        /// Same as the full overload with every category switch off.
        /// </summary>
        public void Load(bool Reset)
        {
            this.Load(Reset, false, false, false, false, false, false, false, false);
        }

        /// <summary>
        /// Builds the greetings page the first time it is called and does nothing afterwards,
        /// because the guard checks _sInnerHTML. Any exception is caught and logged at the end, and
        /// whatever was already written to the page stays.
        /// </summary>
        public void Load(bool Reset, bool WelcomeOn, bool ByebyeOn, bool BdayOn, bool AnniOn, bool SpaOn, bool FreeTextOn, bool RoshHashnaOn, bool PassoverOn)
        {
            string Path;
            // Receives the XSL output, which then becomes the page content.
            StringWriter Writer = new StringWriter(new System.Text.StringBuilder());
            try
            {

                if (this._sInnerHTML == null)
                {
                    // The stylesheet path depends on the token language, so each language can have
                    // its own layout.
                    Path = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "ClientGreetingsList.xsl");

                    XmlDataDocument xmlDocument = new XmlDataDocument();

                    // Starts from 0 so that an HQ station, which skips both branches below, builds
                    // its list without a default item.
                    _iDefaultItemId = 0;

                    if (_Settings.Token.eHeadOfficeType == EldeTro.eHeadOffice_t.HQ)
                    {
                        // this its a stand alone but its has HQ access. - return no items, the user will choose item list
                    }
                    else if ((_Settings.Token.eHeadOfficeType == EldeTro.eHeadOffice_t.New_HQ) || (_Settings.Token.bHeadOfficeStation && !_Settings.Token.Item.bSlave))
                    {
                        // GetParam returns text. An empty value converts to 0, while a non-numeric
                        // value throws and drops into the logging catch with nothing rendered.
                        _iDefaultItemId = Convert.ToInt16(_mdb.GetParam("iDefaultItemId"));
                    }

                    string sXml = null;

                    // When a default item is configured, the list is built for that item with the
                    // head-office flag off. Otherwise the station's own head-office flag and item
                    // id are used.
                    if (_iDefaultItemId > 0)
                    {
                        sXml = xmlClientGreetingsList(false, _iDefaultItemId, EldeTro.dt.Now(), WelcomeOn, ByebyeOn, BdayOn, AnniOn, FreeTextOn, RoshHashnaOn, PassoverOn, SpaOn);
                    }
                    else
                    {
                        sXml = xmlClientGreetingsList(_Settings.Token.bHeadOfficeStation, _Settings.Token.iItemId, EldeTro.dt.Now(), WelcomeOn, ByebyeOn, BdayOn, AnniOn, FreeTextOn, RoshHashnaOn, PassoverOn, SpaOn);
                    }

                    if (_Settings.Token.eHeadOfficeType == EldeTro.eHeadOffice_t.HQ)
                    {
                        // this its a stand alone but its has HQ access. - return no items, the user will choose item list
                    }
                    else if ((_Settings.Token.eHeadOfficeType == EldeTro.eHeadOffice_t.New_HQ) || (_Settings.Token.bHeadOfficeStation && !_Settings.Token.Item.bSlave))
                    {
                        // Adds an iDefaultItemId element with the value 1 as the first child of
                        // the root. It uses the same station condition as above and does not
                        // depend on whether a default item was actually found.
                        sXml = sXml.Replace("<NewDataSet>", "<NewDataSet><iDefaultItemId>1</iDefaultItemId>");
                    }

                    // The list height follows the browser control, 190 pixels shorter. For
                    // example, a 700-pixel control gives an iHeight of 510.
                    int iHeight = this._WebBrowser.Height - 190;
                    // Each of these replaces inserts directly after the root start tag, so the
                    // last one inserted ends up first: iLang, then iHeight, then iDefaultItemId.
                    // Only the root still carries this tag name, because xmlClientGreetingsList
                    // renames every category section.
                    sXml = sXml.Replace("<NewDataSet>", "<NewDataSet><iHeight>" + iHeight.ToString() + "</iHeight>");
                    sXml = sXml.Replace("<NewDataSet>", "<NewDataSet><iLang>" + this._Settings.iLang.ToString() + "</iLang>");
                    // Every row element named Table, in every section, gets its own iLang copy.
                    sXml = sXml.Replace("<Table>", "<Table><iLang>" + this._Settings.iLang.ToString() + "</iLang>");

                    xmlDocument.LoadXml(sXml);

                    // The compiled transform lives on the shared settings object and is created
                    // only once. It is reloaded from Path on every build, so another stylesheet
                    // loaded into it elsewhere is replaced here.
                    if (this._Settings.transform == null)
                    {
                        this._Settings.transform = new XslCompiledTransform();
                    }

                    XslCompiledTransform transform = this._Settings.transform;

                    transform.Load(Path);

                    transform.Transform(xmlDocument, null, Writer);
                    this._sInnerHTML = Writer.ToString();
                    // Rewrites the inline handlers the stylesheet emits so that clicks reach the
                    // host's scripting object, which is what window.external maps to inside a
                    // WinForms WebBrowser. Greetings_Click also changes its argument from the
                    // element to the element id.
                    this._sInnerHTML = this._sInnerHTML.Replace("Greetings_Click(this)", "window.external.Greetings_Click(this.id)");
                    this._sInnerHTML = this._sInnerHTML.Replace("ddl_Change(this.id)", "window.external.ddl_Change(this.id)");
                    // Every occurrence of the text "Images" in the output becomes the token's
                    // images directory, including any occurrence outside an image path.
                    this._sInnerHTML = this._sInnerHTML.Replace("Images", this._Settings.Token.sImagesDir);
                    // The loaded page must already contain an element with id Content. If it does
                    // not, GetElementById returns null and the exception lands in the logging
                    // catch.
                    this._WebBrowser.Document.GetElementById("Content").InnerHtml = this._sInnerHTML;

                    if (this._Settings.Token.eHeadOfficeType == EldeTro.eHeadOffice_t.HQ)
                    {
                    }
                    else if ((this._Settings.Token.eHeadOfficeType == EldeTro.eHeadOffice_t.New_HQ) || (this._Settings.Token.bHeadOfficeStation && !this._Settings.Token.Item.bSlave))
                    {
                        // AddOption is a script function of the page that is called with list id,
                        // text and value. The first entry has empty text and the value "0".
                        this._WebBrowser.Document.InvokeScript("AddOption", new string[] { "ddlItems", "", "0" });

                        for (int i = 0; i < this._Settings.Token.lstItems.Count; i++)
                        {
                            CItem oItem = (CItem)this._Settings.Token.lstItems[i];

                            // Head-office items share the value "0" with the blank entry, so
                            // choosing either one yields 0. Every other item uses its own item id.
                            this._WebBrowser.Document.InvokeScript("AddOption", new string[] { "ddlItems",
								oItem.sName, (oItem.bHeadOffice ? "0" : oItem.iItemId.ToString()) });
                        }

                        // Selects the default item in the drop-down by setting the select
                        // element's value to its id.
                        if (this._iDefaultItemId > 0) this._WebBrowser.Document.GetElementById("ddlItems").SetAttribute("value", this._iDefaultItemId.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                EldeTro.CLogger.LogErr("CCRMG.Load", ex);
            }
        }

        /// <summary>
        /// Regular run with no test order.
        /// </summary>
        public int SendSMS(CLocalMdb.eSendSmsEMailType_t eSendSmsEMailType, bool bSilent)
        {
            return SendSMS(eSendSmsEMailType, bSilent, 0);
        }

        /// <summary>
        /// Sends the greeting SMS for the given type selection and returns how many were sent. It
        /// returns -1 when there is no call-back number, -2 when the rows exceed the credit, and,
        /// in test mode only, -3 when there is nothing to send. A positive iTestOrderId turns on
        /// trace logging and forces the rows to be shown.
        /// </summary>
        public int SendSMS(CLocalMdb.eSendSmsEMailType_t eSendSmsEMailType, bool bSilent, int iTestOrderId)
        {
            CInfoToken Token = this._Settings.Token;
            int iSmsSent = 0;
            int iSent = 0;
            CSms SMS = null;
            string[] MobilePhoneList = null;
            string sSql, sMessage = "";
            string sMsg = "";
            EldeTro.eMailType_t uEmailType;
            // Used both as the sender installation and as the item whose sent flags are updated.
            short iInstallationID = Token.iItemId;

            int iRet = 0;

            string sHttpLink = _mdb.GetParam("bActvSMS_ArrivalLink");
            bool bAddLink = false;
            bool bAddMessag = false;
            int iCredit = 0;

            // Both switches are on only when the stored text equals "True" exactly, which is what
            // bool.ToString gives. Stored values such as "true" or "1" leave them off.
            bAddLink = sHttpLink == true.ToString();
            bAddMessag = _mdb.GetParam("bWelcomeSMS_ArrivalLink") == true.ToString();

            // The credit is read from the parent item's row. These two lines run outside the try,
            // so a database failure here reaches the caller instead of being logged.
            sSql = "select iSMSCredit from Items where iItemId = " + Token.iParentItemId;
            iCredit = _mdb.ExecuteIntScalar(sSql);

            try
            {
                String callBack = CLocalMdb.sGetCallBack(_mdb, Token.iItemId);
                // A null call-back is treated like an empty one, so both take the -1 path below.
                if (callBack == null)
                    callBack = "";

                if (callBack == "")
                {
                    // Silent runs skip the message box but still return -1.
                    if (!bSilent)
                    {
                        sMsg = _mdb.Translate("mandatory", Token.eLang) + " " + _mdb.Translate("Call Back No.", Token.eLang);
                        CalvoNix.CMsg.Show(Token, sMsg, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    iRet = -1; //no caller
                    return iRet;
                }

                string sRegardsLine = "";
                ArrayList alSmsData = null;

                if (iTestOrderId > 0)
                {
                    // LogErr is used here as a trace channel for test orders, not only for errors.
                    EldeTro.CLogger.LogErr("Before CLocalMdb.iPrepare_SMSList");
                }

                // Returns one DataSet per greeting type. A DataSet's position in the list is later
                // cast to eMailType_t, so the order of the list decides which type each DataSet is
                // sent as.
                alSmsData = CLocalMdb.iPrepare_SMSList(_mdb, this._Settings.Token, this._Settings.Token.bHeadOffice, this._Settings.Token.iItemId, eSendSmsEMailType, iTestOrderId);

                if (iTestOrderId > 0)
                {
                    EldeTro.CLogger.LogErr("After CLocalMdb.iPrepare_SMSList" + (alSmsData == null ? "null" : alSmsData.Count.ToString()));
                }


                DataSet ds;
                int total = 0;
                // Counts every row across all types before anything is sent. For example, 30
                // welcome rows plus 25 bye-bye rows give 55. A null list throws inside the try, is
                // logged, and the method returns 0.
                for (int i = 0; i < alSmsData.Count; i++)
                {
                    ds = (DataSet)alSmsData[i];
                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        total = total + ds.Tables[0].Rows.Count;
                    }
                }
                // The check is all-or-nothing and uses the row count, before rows are filtered,
                // grouped or de-duplicated. With 55 rows and a credit of 50, nothing is sent and
                // -2 is returned.
                if (total > iCredit)
                {
                    if (iTestOrderId > 0)
                    {
                        EldeTro.CLogger.LogErr("No sms Credit");
                    }
                    return -2; //no credit
                }

                // An empty run is an error (-3) only for a test order. A regular run returns 0.
                if (total == 0)
                {
                    if (iTestOrderId > 0)
                    {
                        EldeTro.CLogger.LogErr("Nothing to send");
                        return -3; //no sms
                    }

                    return 0;
                }

                if (iTestOrderId > 0)
                {
                    EldeTro.CLogger.LogErr("Loop:");
                }

                for (int idx = 0; idx < alSmsData.Count; idx++)
                {
                    // List index 0 becomes the type with value 0, index 1 the type with value 1,
                    // and so on.
                    uEmailType = (EldeTro.eMailType_t)idx;
                    ds = (DataSet)alSmsData[idx];

                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        if (iTestOrderId > 0)
                        {
                            // For a test order, every row is forced to show SMS and gets the flag
                            // for the chosen type, so it is sent whatever its stored flags are.
                            // Setting a value through the view changes the underlying row.
                            foreach (DataRowView drv in ds.Tables[0].DefaultView)
                            {
                                drv["bShowSMS"] = 1;

                                if (eSendSmsEMailType == CLocalMdb.eSendSmsEMailType_t.WelcomeOnly)
                                {
                                    drv["bWelcomeSMS"] = 1;
                                }
                                else if (eSendSmsEMailType == CLocalMdb.eSendSmsEMailType_t.ByeByeOnly)
                                {
                                    drv["bByeByeSMS"] = 1;
                                }
                            }
                        }


                        // The prepared DataSet goes back through dsGetClientsForGreetings with the
                        // parent item and the type. The first table of that result is the working
                        // view for the rest of this type.
                        DataView dvData = CLocalMdb.dsGetClientsForGreetings(_mdb, Token.iParentItemId, uEmailType, ds, false, true).Tables[0].DefaultView;

                        foreach (DataRowView drv in dvData)
                        {
                            try
                            {
                                // An empty or DBNull bShowSMS becomes 0, because DBNull.ToString()
                                // is empty. Every row then holds a number that the "bShowSMS = 1"
                                // filter below can compare.
                                if (string.IsNullOrEmpty(drv["bShowSMS"].ToString()))
                                {
                                    drv["bShowSMS"] = 0;
                                }
                            }
                            catch
                            {
                                drv["bShowSMS"] = 0;
                            }
                        }

                        // From here on, dvData[i] indexes only the rows marked for SMS, so every
                        // index below refers to this filtered view.
                        dvData.RowFilter = "bShowSMS = 1";

                        // The scan below finds the smallest and largest row language to size the
                        // per-language text array. The start values 10 and -1 are replaced by the
                        // first row unless its language is above 10.
                        Int16 iLangMin = 10;
                        Int16 iLangMax = -1;
                        Int16 iLang = 0;
                        if (iTestOrderId > 0)
                        {
                            EldeTro.CLogger.LogErr("dv.Count: " + dvData.Count);
                        }

                        if (dvData.Count > 0)
                        {
                            for (int i = 0; i < dvData.Count; i++)
                            {
                                try
                                {
                                    iLang = Convert.ToInt16(dvData[i]["iLang"]);
                                }
                                catch
                                {
                                    // A missing or non-numeric iLang counts as the token language.
                                    iLang = Convert.ToInt16(Token.iLang);
                                }

                                if (iLang < iLangMin) iLangMin = iLang;
                                if (iLang > iLangMax) iLangMax = iLang;
                            }

                            // One slot per language from min to max. For example, rows in
                            // languages 1 and 3 give three slots for languages 1, 2 and 3, and
                            // language 2 is looked up too even if no row uses it.
                            Array smsArr = Array.CreateInstance(typeof(string), iLangMax - iLangMin + 1);

                            // prepare the message text per language
                            for (int iLangIdx = 0; iLangIdx <= iLangMax - iLangMin; iLangIdx++)
                            {
                                int iSMSLang = iLangIdx + iLangMin;
                                // Language 0 reads "SMS_Regards_Line_" plus the type value. Other
                                // languages also add the language, so language 2 with type 1 reads
                                // "SMS_Regards_Line_2_1".
                                if (iSMSLang == 0)
                                {
                                    sRegardsLine = _mdb.GetParamLong(Token.iItemId, "SMS_Regards_Line_" + ((int)uEmailType).ToString());
                                }
                                else
                                {
                                    sRegardsLine = _mdb.GetParamLong(Token.iItemId, "SMS_Regards_Line_" + Convert.ToInt32(iSMSLang).ToString() + "_" + ((int)uEmailType).ToString());
                                }

                                if (sRegardsLine == null) sRegardsLine = "";
                                // Both escaped and real line breaks are removed first. After that,
                                // only "<br />" markers become newlines, so the stored line layout
                                // does not leak into the SMS.
                                sRegardsLine = sRegardsLine.Replace("\\n", "");
                                sRegardsLine = sRegardsLine.Replace("\n", "");
                                sRegardsLine = sRegardsLine.Replace("<br />", "\n");

                                smsArr.SetValue(sRegardsLine, iLangIdx);
                            }

                            // One sender object is reused for every type in this run.
                            if (SMS == null) SMS = new CSms();

                            ArrayList alSmsPackages = new ArrayList();
                            ArrayList indexesToRemoveToClientScreen = new ArrayList();

                            // Reminders, and welcomes when the arrival-link setting is on, get one
                            // package per client because their text carries client data. Every
                            // other type goes to the grouped branch, which sends one package per
                            // language.
                            if (uEmailType == EldeTro.eMailType_t.ActvityReminder || (uEmailType == EldeTro.eMailType_t.Welcome && bAddMessag))
                            {
                                MobilePhoneList = new string[dvData.Count];
                                for (int i = 0; i < dvData.Count; i++)
                                {
                                    MobilePhoneList[i] = dvData[i]["sTel"].ToString();
                                }

                                // an array of the latest sms within each greeting package - if exist
                                Dictionary<int, bool> hashPackageSms = new Dictionary<int, bool>();
                                for (int i = 0; i < dvData.Count; i++)
                                {
                                    // As in the range scan above, a missing or non-numeric iLang
                                    // falls back to the token language.
                                    Int16 iRowLang;
                                    try
                                    {
                                        iRowLang = Convert.ToInt16(dvData[i]["iLang"]);
                                    }
                                    catch
                                    {
                                        iRowLang = Convert.ToInt16(Token.iLang);
                                    }
                                    int iPackageParentLineId = 0;

                                    try
                                    {
                                        // A missing or unreadable iPackageParentLineId stays 0,
                                        // which means the row is not part of a package.
                                        iPackageParentLineId = Convert.ToInt32(dvData[i]["iPackageParentLineId"]);
                                    }
                                    catch
                                    {
                                    }

                                    // SMS
                                    sMessage = smsArr.GetValue(iRowLang - iLangMin).ToString();

                                    // Rows whose language has no text are not sent and are
                                    // collected for clearing at the end.
                                    if (sMessage.Length > 0)
                                    {
                                        // Serves as the date for reminder text when dtStart is
                                        // missing or unreadable, and is ignored by the other
                                        // types.
                                        DateTime dtActTime = Convert.ToDateTime("2001-01-01");

                                        try
                                        {
                                            if (uEmailType == EldeTro.eMailType_t.ActvityReminder)
                                            {
                                                dtActTime = Convert.ToDateTime(dvData[i]["dtStart"]);
                                            }
                                        }
                                        catch
                                        {
                                        }

                                        string sClientName = "";
                                        try
                                        {
                                            sClientName = dvData[i]["sFullName"].ToString();
                                        }
                                        catch
                                        {
                                        }

                                        // A row with an empty phone number is skipped and
                                        // collected for clearing like a row with no text.
                                        string tel = dvData[i]["sTel"].ToString();

                                        if (sMessage.Length > 0 && tel.Length > 0)
                                        {
                                            CSmsPackage objSmsPack = new CSmsPackage();

                                            objSmsPack.aList = new string[] { tel };

                                            if (uEmailType == EldeTro.eMailType_t.ActvityReminder)
                                            {
                                                // If the template places the date or time itself,
                                                // the tokens are filled with the current culture's
                                                // short formats. For example, "See you @DATE@"
                                                // becomes "See you " plus the short date.
                                                if (sMessage.Contains("@DATETIME@") || sMessage.Contains("@TIME@") || sMessage.Contains("@DATE@"))
                                                {
                                                    if (sMessage.Contains("@DATETIME@")) sMessage = sMessage.Replace("@DATETIME@", dtActTime.ToShortDateString() + " " + dtActTime.ToShortTimeString());
                                                    if (sMessage.Contains("@DATE@")) sMessage = sMessage.Replace("@DATE@", dtActTime.ToShortDateString());
                                                    if (sMessage.Contains("@TIME@")) sMessage = sMessage.Replace("@TIME@", dtActTime.ToShortTimeString());
                                                }
                                                else
                                                {
                                                    // A template without date tokens gets the date and
                                                    // time of the activity appended after a space.
                                                    sMessage = sMessage + " " + dtActTime.ToShortDateString() + " " + dtActTime.ToShortTimeString();
                                                }
                                            }

                                            if (sMessage.Contains("@CLIENTNAME@")) sMessage = sMessage.Replace("@CLIENTNAME@", sClientName);

                                            try
                                            {
                                                // The order id and item id tokens are filled only
                                                // when the column exists. Otherwise the error is
                                                // swallowed and the token stays in the text.
                                                if (sMessage.Contains("@RESID@"))
                                                    sMessage = sMessage.Replace("@RESID@", dvData[i]["iOrderId"].ToString());
                                            }
                                            catch
                                            {
                                            }

                                            try
                                            {
                                                if (sMessage.Contains("@ITEMID@"))
                                                {
                                                    string sItemId = dvData[i]["iItemId"].ToString();
                                                    sMessage = sMessage.Replace("@ITEMID@", sItemId);
                                                }
                                            }
                                            catch
                                            {
                                            }

                                            try
                                            {
                                                if (sMessage.Contains("@SITENAME@"))
                                                {
                                                    string sItemName = "";

                                                    // When the token has a branch, the branch name is
                                                    // used. If that is empty, or there is no branch, the
                                                    // item name in the row's language is used instead.
                                                    if (Token.iItemBranchId > 0)
                                                    {
                                                        string sSql2 = string.Format("select sName from ItemBranches where iItemId = {0} and iItemBranchId = {1}",
                                                            Token.iItemId, Token.iItemBranchId);
                                                        sItemName = _mdb.ExecuteScaler(sSql2);
                                                    }

                                                    if (string.IsNullOrEmpty(sItemName))
                                                    {
                                                        sItemName = _mdb.ItemName(Token.iItemId, (EldeTro.eLang_t)(int)iRowLang);
                                                    }

                                                    sMessage = sMessage.Replace("@SITENAME@", sItemName);
                                                }
                                            }
                                            catch
                                            {
                                            }

                                            try
                                            {
                                                // Appends an arrival-confirmation link on a new
                                                // line, built from the row's item and order ids and
                                                // an activity id of 0. If the conversion fails, the
                                                // link is dropped and the message is still sent.
                                                if ((uEmailType == EldeTro.eMailType_t.ActvityReminder & bAddLink) || (uEmailType == EldeTro.eMailType_t.Welcome & bAddMessag))
                                                {
                                                    CSmsFriendlyLinkParams objSmsLink = new CSmsFriendlyLinkParams();
                                                    var ItemId = Convert.ToInt16(dvData[i]["iItemId"]);
                                                    var OrderId = Convert.ToInt32(dvData[i]["iOrderId"]);
                                                    short actId = 0;
                                                    sMessage = sMessage + "\n" + objSmsLink.ArrivalConfirmation(ItemId, OrderId, actId);
                                                }
                                            }
                                            catch
                                            {
                                            }

                                            objSmsPack.sSMSMessage = sMessage;

                                            // Only the first row of each package produces an SMS.
                                            // For example, three rows with iPackageParentLineId 77
                                            // send one message, while rows with 0 always send
                                            // their own. The skipped package rows stay marked and
                                            // are recorded as sent.
                                            if (iPackageParentLineId == 0 || !hashPackageSms.ContainsKey(iPackageParentLineId))
                                            {
                                                if (iPackageParentLineId > 0)
                                                {
                                                    hashPackageSms.Add(iPackageParentLineId, true);
                                                }
                                                alSmsPackages.Add(objSmsPack);
                                            }
                                        }
                                        else
                                        {
                                            indexesToRemoveToClientScreen.Add(i);
                                        }
                                    }
                                    else
                                    {
                                        indexesToRemoveToClientScreen.Add(i);
                                    }
                                }


                                if (indexesToRemoveToClientScreen.Count > 0)
                                {
                                    // Setting bShowSMS to 0 drops the row out of the "bShowSMS =
                                    // 1" view at once, which moves the rows after it. Clearing
                                    // from the highest index down keeps the lower indexes valid.
                                    // For example, with 2 and 5 collected, clearing 2 first would
                                    // shift the row at 5 to 4.
                                    for (int i = indexesToRemoveToClientScreen.Count - 1; i >= 0; i--)
                                    {
                                        dvData[(int)indexesToRemoveToClientScreen[i]]["bShowSMS"] = 0;
                                    }
                                }

                                if (iTestOrderId > 0)
                                {
                                    EldeTro.CLogger.LogErr("before _CSms.SendSMS");
                                }

                                // The sender takes a typed CSmsPackage array, so the ArrayList is
                                // copied into one of the same length.
                                Array sendSmsArr = Array.CreateInstance(typeof(CSmsPackage), alSmsPackages.Count);

                                for (int i = 0; i < alSmsPackages.Count; i++)
                                {
                                    sendSmsArr.SetValue(alSmsPackages[i], i);
                                }

                                // The return value is added to the total. When it is above zero,
                                // the sent flags are written for the rows still in the view.
                                iSent = SMS.SendSMS(Token, _mdb, (CSmsPackage[])sendSmsArr, callBack, iInstallationID);

                                iSmsSent = iSmsSent + iSent;

                                if (iSent > 0)
                                {
                                    // Setting the filter again refreshes the view before the
                                    // remaining rows are recorded as sent.
                                    dvData.RowFilter = "bShowSMS = 1";

                                    CLocalMdb.bUpdateSMSSent(_mdb, iInstallationID, dvData, uEmailType);

                                    if (uEmailType == EldeTro.eMailType_t.ActvityReminder)
                                    {
                                        try
                                        {
                                            foreach (KeyValuePair<int, bool> kvp in hashPackageSms)
                                            {
                                                // For reminders, each package parent line is also
                                                // marked as sent. Failures here are ignored so that
                                                // the row updates above stand.
                                                CLocalMdb.bUpdateSMSSent_Package_ActvityReminder(_mdb, iInstallationID, kvp.Key, uEmailType);
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Grouped path: one package per language whose text is not empty,
                                // holding the phones of every shown row in that language.
                                for (int iSMSLang = 0; iSMSLang <= iLangMax - iLangMin; iSMSLang++)
                                {
                                    if (smsArr.GetValue(iSMSLang).ToString().Length > 0)
                                    {
                                        int iAppLang = iSMSLang + iLangMin;

                                        // The slot index is turned back into a language. With a
                                        // minimum of 1, slot 0 filters on "bShowSMS = 1 AND iLang
                                        // = 1".
                                        dvData.RowFilter = "bShowSMS = 1 AND iLang = " + iAppLang;

                                        MobilePhoneList = new string[dvData.Count];
                                        for (int i = 0; i < dvData.Count; i++)
                                        {
                                            MobilePhoneList[i] = dvData[i]["sTel"].ToString();
                                        }

                                        CSmsPackage objSmsPack = new CSmsPackage();

                                        objSmsPack.aList = MobilePhoneList;
                                        objSmsPack.sSMSMessage = smsArr.GetValue(iSMSLang).ToString();

                                        alSmsPackages.Add(objSmsPack);
                                    }
                                }

                                Array sendSmsArr = Array.CreateInstance(typeof(CSmsPackage), alSmsPackages.Count);

                                for (int i = 0; i < alSmsPackages.Count; i++)
                                {
                                    sendSmsArr.SetValue(alSmsPackages[i], i);
                                }

                                iSent = SMS.SendSMS(Token, _mdb, (CSmsPackage[])sendSmsArr, callBack, iInstallationID);

                                iSmsSent = iSmsSent + iSent;

                                if (iSent > 0)
                                {
                                    // Uses the same language walk and filter as the send loop, so
                                    // the rows recorded as sent are the rows that were packaged.
                                    for (int iSMSLang = 0; iSMSLang <= iLangMax - iLangMin; iSMSLang++)
                                    {
                                        if (smsArr.GetValue(iSMSLang).ToString().Length > 0)
                                        {
                                            int iAppLang = iSMSLang + iLangMin;

                                            dvData.RowFilter = "bShowSMS = 1 AND iLang = " + iAppLang;

                                            if (dvData.Count > 0)
                                            {
                                                CLocalMdb.bUpdateSMSSent(_mdb, iInstallationID, dvData, uEmailType);
                                            }
                                        }
                                    }
                                }
                            } //else
                        } //if (dvData.Count > 0)
                    } //if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the run here. The count of messages sent so far is still
                // returned.
                EldeTro.CLogger.LogErr("SendSMS " + (iTestOrderId > 0 ? "OrderId: " + iTestOrderId : ""), ex);
            }

            return iSmsSent;
        }

        /// <summary>
        /// Rebuilds the mailing list and then raises the settings flag that CancelSendMails lowers.
        /// </summary>
        public void SendMails()
        {
            // Empties the whole table, not only one item, before any list is built.
            string sSql = "delete from tmpMailingList";

            this._mdb.ExecuteSQL(sSql);

            // A New_HQ head-office station builds either for its configured default item or, when
            // none is set, for every item. Every other station builds only for its mail item.
            if (_Settings.Token.bHeadOfficeStation && _Settings.Token.eHeadOfficeType == EldeTro.eHeadOffice_t.New_HQ)
            {
                short _iHQID = 0;

                if ((_Settings.Token.eHeadOfficeType == EldeTro.eHeadOffice_t.New_HQ) || (_Settings.Token.bHeadOfficeStation && !_Settings.Token.Item.bSlave))
                {
                    _iHQID = Convert.ToInt16(_mdb.GetParam("iDefaultItemId"));
                }

                // No default item means one list per item found in Items, each built with the
                // station's head-office flag.
                if (_iHQID == 0)
                {
                    sSql = "select distinct iItemId from Items";
                    DataSet dsItem = _mdb.ds(sSql);
                    for (int i = 0; i < dsItem.Tables[0].Rows.Count; i++)
                    {
                        short iItemId = Convert.ToInt16(dsItem.Tables[0].Rows[i][0]);
                        CreateMailingList(_Settings.Token.bHeadOfficeStation, iItemId);
                    }
                }
                else
                {
                    // A configured default item is built on its own with the head-office flag off.
                    CreateMailingList(false, _iHQID);
                }
            }
            else
            {
                CreateMailingList(_Settings.Token.bHeadOfficeStation, _Settings.Token.iMailItemId);
            }

            this._Settings.bSendGreetingMails = true;
        }

        /// <summary>
        /// Fills tmpMailingList for one item from the ClientGreetingsList template and returns
        /// false on any exception. The day offsets and the Midalia setting come from the token's
        /// mail item, whatever iItemId is passed.
        /// </summary>
        public bool CreateMailingList(bool bHeadOffice, short iItemId)
        {
            bool bSuccess = true;
            string stmp = "";
            try
            {
                DateTime dtNow = EldeTro.dt.Now();
                // Removes this item's previous rows so the item can be rebuilt without duplicates,
                // even when this method is called without SendMails.
                stmp = "delete from tmpMailingList where iItemId = @iItemId";
                stmp = stmp.Replace("@iItemId", iItemId.ToString());
                bSuccess = _mdb.ExecuteSQL(stmp);

                stmp = _mdb.SQLQuery("ClientGreetingsList");
                stmp = stmp.Replace("@bHeadOffice", bHeadOffice ? "1" : "0");
                stmp = stmp.Replace("@dtDate", dtNow.ToString("yyyy-MM-dd"));
                stmp = stmp.Replace("@iItemId", iItemId.ToString());

                int iDays, iDaysEsh;

                // Offsets 0 to 6 come from iDaysBeforeTerm_n. A missing, zero or unreadable value
                // defaults to 1 for n = 1 and to 5 otherwise, so a missing iDaysBeforeTerm_3 fills
                // @iDaysTerm_3 with 5.
                for (int i = 0; i < 7; i++)
                {
                    try { iDays = Convert.ToInt32(_mdb.GetParam(_Token.iMailItemId, "iDaysBeforeTerm_" + i.ToString())); }
                    catch { iDays = 0; }

                    if (iDays == 0) iDays = i == 1 ? 1 : 5;

                    // The _Esh placeholder must be replaced before the plain one, because
                    // "@iDaysTerm_0" is a prefix of "@iDaysTerm_0_Esh". In the other order, the
                    // plain value would be spliced in, leaving for example "5_Esh" in the SQL. An
                    // unset _Esh value takes the plain offset.
                    if (i == 0)
                    {
                        try { iDaysEsh = Convert.ToInt32(_mdb.GetParam(_Token.iMailItemId, "iDaysBeforeTerm_" + i.ToString() + "_Esh")); }
                        catch { iDaysEsh = 0; }

                        if (iDaysEsh == 0) iDaysEsh = iDays;


                        stmp = stmp.Replace("@iDaysTerm_" + i.ToString() + "_Esh", iDaysEsh.ToString());
                    }

                    stmp = stmp.Replace("@iDaysTerm_" + i.ToString(), iDays.ToString());
                }

                // The template holds one statement per mail type separated by '~'. Segment 0 is
                // never used here.
                string[] aSQLs = stmp.Split(Convert.ToChar("~"));

                bool bSendMailViaMidalia = false;

                try
                {
                    // Compares without case against "true". A missing value throws on ToLower and
                    // counts as false.
                    bSendMailViaMidalia = _Settings.mdb.GetParam(_Settings.Token.iMailItemId, "SendMailViaMidalia").ToLower() == true.ToString().ToLower();
                }
                catch
                {
                    bSendMailViaMidalia = false;
                }

                for (int i = 1; i < aSQLs.Length; i++)
                {
                    // Segment i is treated as the mail type whose value is i - 1, so the segment
                    // order in the template must follow the enum order.
                    EldeTro.eMailType_t uEmailType = (EldeTro.eMailType_t)(i - 1);

                    // When mail goes through the external Midalia sender, free text and the two
                    // holidays are not written to the list here.
                    bool bByPassMail = bSendMailViaMidalia && (uEmailType == EldeTro.eMailType_t.FreeText || uEmailType == EldeTro.eMailType_t.Passover || uEmailType == EldeTro.eMailType_t.Roshhashana);

                    // Item 1002 always gets these lists, whatever the Midalia setting.
                    if (iItemId == 1002)
                    {
                        bByPassMail = false;
                    }

                    if (!bByPassMail)
                    {
                        stmp = aSQLs[i];
                        // Each UNION branch becomes its own INSERT ... SELECT statement. For
                        // example, "SELECT a UNION SELECT b" turns into two inserts, and
                        // duplicates that UNION would have removed are inserted.
                        stmp = stmp.Replace("UNION", "~");
                        string[] sSQLsx = stmp.Split(Convert.ToChar("~"));

                        for (int j = 0; j < sSQLsx.Length; j++)
                        {
                            // Each SELECT must return eight columns in this order to fit the
                            // INSERT column list.
                            stmp = "INSERT INTO tmpMailingList (iItemId, iId, sFullName, sEmailAdd, iLang, iEmailType, iSubItemId, iAgentId) " + sSQLsx[j];

                            // For segment 1, the first two SELECTs can swap their literal 0
                            // sub-item for R.iSubItemId. This works only if the SQL contains the
                            // exact text ", 0 as iSubItemId" and an alias R.
                            if (i == 1 && _mdb.GetParam(_Token.iMailItemId, "bWelcomeRoomTypeRemark") == "1" && j < 2)
                            {
                                stmp = stmp.Replace(", 0 as iSubItemId", ", R.iSubItemId");
                            }
                            else if (i == 2 && _mdb.GetParam(_Token.iMailItemId, "bByeByeAgentTypeRemark") == "1")
                            {
                                // For segment 2, every SELECT can take the agent from alias O,
                                // with null turned into 0. This also depends on the exact literal
                                // ", 0 as iAgentId".
                                stmp = stmp.Replace(", 0 as iAgentId", ", case when O.iAgentId is null then 0 else O.iAgentId end as iAgentId");
                            }

                            bSuccess = _mdb.ExecuteSQL(stmp);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failing statement text is logged with the exception, and the caller gets
                // false.
                EldeTro.CLogger.LogErr("CreateMailingList " + stmp, ex);
                return false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Lowers the send flag raised by SendMails and passes true to UpdFreeTextMailFlag.
        /// </summary>
        public void CancelSendMails()
        {
            this._Settings.bSendGreetingMails = false;
            this._mdb.UpdFreeTextMailFlag(true);
        }

        #region [ SQL queries ]

        public string xmlClientGreetingsList(bool bHeadOffice, short iItemId, DateTime dtDate, bool WelcomeOn,
            bool ByebyeOn, bool BdayOn, bool AnniOn, bool FreeTextOn, bool RoshHashnaOn, bool PassoverOn, bool SpaOn)
        {
            return xmlClientGreetingsList(bHeadOffice, iItemId, null, null, null, null, null, null, null, null);
        }

        /// <summary>
        /// Builds the XML that Load transforms. The root is NewDataSet with an optional bHeadOffice
        /// child, followed by one section per category in a fixed order. Rosh Hashana and Passover
        /// sections are added only for a Hebrew token. Every section carries a bActive flag, and
        /// all but the holidays and free text also carry bActiveSMS.
        /// </summary>
        public string xmlClientGreetingsList(bool HeadOffice, short iItemId, DataSet Welcome, DataSet Byebye,
            DataSet Birthday, DataSet Spa, DataSet Anniversary, DataSet RoshHashana, DataSet Passover, DataSet FreeText)
        {
            string sXml = "";
            string sTmp = "";
            string sReturn;
            StringBuilder sb = new StringBuilder();

            try
            {
                sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                sb.Append("<NewDataSet>");

                // The bHeadOffice element appears only when the flag is true. There is no element
                // with 0.
                if (HeadOffice)
                    sb.Append("<bHeadOffice>1</bHeadOffice>");

                EldeTro.eMailType_t uEmailType;
                bool bActive;
                bool bSendMail = false;
                bool bSendSMS = false;
                int iRet = 0;

                bSendSMS = bSendMail = false;
                uEmailType = EldeTro.eMailType_t.Welcome;
                // The same code table is used for every category: 2 means mail only, 11 means SMS
                // only, 12 means both, and any other value means neither. The check always uses
                // the token's mail item.
                iRet = CLocalMdb.iCheckSendMailSms(_mdb, this._Settings.Token.iMailItemId, uEmailType);

                switch (iRet)
                {
                    case 2:
                        bSendMail = true;
                        break;
                    case 11:
                        bSendSMS = true;
                        break;
                    case 12:
                        bSendSMS = true;
                        bSendMail = true;
                        break;
                }

                bActive = iRet > 0;

                // A DataSet's rows are embedded only when the category is active. Otherwise the
                // DataSet is dropped and an empty section is written.
                if (Welcome != null & bActive)
                {
                    sTmp = Welcome.GetXml();
                }
                else
                {
                    Welcome = null;
                }


                // "<NewDataSet />" is what GetXml returns for a DataSet that has no rows, so an
                // empty result also gets the empty section.
                if (Welcome != null && sTmp != "<NewDataSet />")
                {
                    // The flags are injected as the first children of the DataSet's root, and then
                    // every "NewDataSet" in the fragment is renamed. This leaves only the outer
                    // root with that name.
                    sTmp = sTmp.Replace("<NewDataSet>", "<NewDataSet><bActive>" + (bSendMail ? "1" : "0") + "</bActive><bActiveSMS>" + (bSendSMS ? "1" : "0") + "</bActiveSMS>");
                    sTmp = sTmp.Replace("NewDataSet", "Welcome");
                    sb.Append(sTmp);
                }
                else
                {
                    // Empty section with the flags only. For example, code 11 gives
                    // <Welcome><bActive>0</bActive><bActiveSMS>1</bActiveSMS></Welcome>.
                    sTmp = "<Welcome><bActive>" + (bSendMail ? "1" : "0") + "</bActive><bActiveSMS>" + (bSendSMS ? "1" : "0") + "</bActiveSMS></Welcome>";
                    sb.Append(sTmp);
                }

                bSendSMS = bSendMail = false;
                uEmailType = EldeTro.eMailType_t.ByeBye;
                iRet = CLocalMdb.iCheckSendMailSms(_mdb, this._Settings.Token.iMailItemId, uEmailType);

                switch (iRet)
                {
                    case 2:
                        bSendMail = true;
                        break;
                    case 11:
                        bSendSMS = true;
                        break;
                    case 12:
                        bSendSMS = true;
                        bSendMail = true;
                        break;
                }

                bActive = iRet > 0;

                // Bye-bye follows the welcome pattern, but the gate uses the two flags directly
                // instead of a positive code.
                if (Byebye != null && (bSendSMS || bSendMail))
                {
                    sTmp = Byebye.GetXml();
                }
                else
                {
                    Byebye = null;
                }

                if (Byebye != null && sTmp != "<NewDataSet />")
                {
                    sTmp = sTmp.Replace("<NewDataSet>", "<NewDataSet><bActive>" + (bSendMail ? "1" : "0") + "</bActive><bActiveSMS>" + (bSendSMS ? "1" : "0") + "</bActiveSMS>");
                    sTmp = sTmp.Replace("NewDataSet", "ByeBye");
                    sb.Append(sTmp);
                }
                else
                {
                    sTmp = "<ByeBye><bActive>" + (bSendMail ? "1" : "0") + "</bActive><bActiveSMS>" + (bSendSMS ? "1" : "0") + "</bActiveSMS></ByeBye>";
                    sb.Append(sTmp);
                }

                bSendSMS = bSendMail = false;
                uEmailType = EldeTro.eMailType_t.BirthDay;
                iRet = CLocalMdb.iCheckSendMailSms(_mdb, this._Settings.Token.iMailItemId, uEmailType);

                switch (iRet)
                {
                    case 2:
                        bSendMail = true;
                        break;
                    case 11:
                        bSendSMS = true;
                        break;
                    case 12:
                        bSendSMS = true;
                        bSendMail = true;
                        break;
                }

                bActive = iRet > 0;

                if (Birthday != null && (bSendMail || bSendSMS))
                {
                    sTmp = Birthday.GetXml();
                }

                if (Birthday != null && sTmp != "<NewDataSet />")
                {
                    sTmp = sTmp.Replace("<NewDataSet>", "<NewDataSet><bActive>" + (bSendMail ? "1" : "0") + "</bActive><bActiveSMS>" + (bSendSMS ? "1" : "0") + "</bActiveSMS>");
                    sTmp = sTmp.Replace("NewDataSet", "Birthday");
                    sb.Append(sTmp);
                }
                else
                {
                    sTmp = "<Birthday><bActive>" + (bSendMail ? "1" : "0") + "</bActive><bActiveSMS>" + (bSendSMS ? "1" : "0") + "</bActiveSMS></Birthday>";
                    sb.Append(sTmp);
                }

                bSendSMS = bSendMail = false;
                // The reminder category has no mail option. Any code above 10 means SMS, so 11 and
                // 12 both enable it, and its section is named SPA.
                uEmailType = EldeTro.eMailType_t.ActvityReminder;
                iRet = CLocalMdb.iCheckSendMailSms(_mdb, this._Settings.Token.iMailItemId, uEmailType);

                bSendMail = false;
                bSendSMS = iRet > 10;

                bActive = bSendSMS;

                if (Spa != null & bSendSMS)
                {
                    sTmp = Spa.GetXml();
                }
                else
                {
                    Spa = null;
                }

                if (Spa != null && sTmp != "<NewDataSet />")
                {
                    sTmp = sTmp.Replace("<NewDataSet>", "<NewDataSet><bActive>" + (bSendMail ? "1" : "0") + "</bActive><bActiveSMS>" + (bSendSMS ? "1" : "0") + "</bActiveSMS>");
                    sTmp = sTmp.Replace("NewDataSet", "SPA");
                    sb.Append(sTmp);
                }
                else
                {
                    sTmp = "<SPA><bActive>" + (bSendMail ? "1" : "0") + "</bActive><bActiveSMS>" + (bSendSMS ? "1" : "0") + "</bActiveSMS></SPA>";
                    sb.Append(sTmp);
                }

                bSendSMS = bSendMail = false;
                uEmailType = EldeTro.eMailType_t.Marriage;
                iRet = CLocalMdb.iCheckSendMailSms(_mdb, this._Settings.Token.iMailItemId, uEmailType);

                switch (iRet)
                {
                    case 2:
                        bSendMail = true;
                        break;
                    case 11:
                        bSendSMS = true;
                        break;
                    case 12:
                        bSendSMS = true;
                        bSendMail = true;
                        break;
                }

                bActive = iRet > 0;

                if (Anniversary != null && (bSendSMS || bSendMail))
                {
                    sTmp = Anniversary.GetXml();
                }
                else
                {
                    Anniversary = null;
                }

                if (Anniversary != null && sTmp != "<NewDataSet />")
                {
                    sTmp = sTmp.Replace("<NewDataSet>", "<NewDataSet><bActive>" + (bSendMail ? "1" : "0") + "</bActive><bActiveSMS>" + (bSendSMS ? "1" : "0") + "</bActiveSMS>");
                    sTmp = sTmp.Replace("NewDataSet", "Anniversary");
                    sb.Append(sTmp);
                }
                else
                {
                    sTmp = "<Anniversary><bActive>" + (bSendMail ? "1" : "0") + "</bActive><bActiveSMS>" + (bSendSMS ? "1" : "0") + "</bActiveSMS></Anniversary>";
                    sb.Append(sTmp);
                }

                // The two holiday sections exist only when the token language is Hebrew. For other
                // languages they are left out of the XML entirely.
                if (_Settings.Token.eLang == EldeTro.eLang_t.Heb)
                {
                    if (RoshHashana != null)
                    {
                        sTmp = RoshHashana.GetXml();
                        //remove any control chracters 
                        sTmp = sTmp.Replace("&#x13;", "");
                    }
                    else
                    {
                        sTmp = "<NewDataSet />";
                    }

                    if (sTmp != "<NewDataSet />")
                    {
                        // Holiday and free-text sections that have rows are always marked active,
                        // and they have no bActiveSMS flag.
                        sTmp = sTmp.Replace("<NewDataSet>", "<NewDataSet><bActive>1</bActive>");
                        sTmp = sTmp.Replace("NewDataSet", "RoshHashna");
                        sb.Append(sTmp);
                    }
                    else
                    {
                        // With no rows, the flag is the count of matching Items rows: "1" when the
                        // item has bGreet_3 set, "0" when it does not.
                        string sSql = "SELECT count(iItemId) FROM Items WHERE iItemId = " + iItemId.ToString() + " and bGreet_3 = 1";
                        sReturn = _mdb.ExecuteScaler(sSql);
                        sTmp = "<RoshHashna><bActive>" + sReturn + "</bActive></RoshHashna>";
                        sb.Append(sTmp);
                    }

                    if (Passover != null)
                    {
                        sTmp = Passover.GetXml();
                    }
                    else
                    {
                        sTmp = "<NewDataSet />";
                    }

                    if (sTmp != "<NewDataSet />")
                    {
                        sTmp = sTmp.Replace("<NewDataSet>", "<NewDataSet><bActive>1</bActive>");
                        sTmp = sTmp.Replace("NewDataSet", "Passover");
                        sb.Append(sTmp);
                    }
                    else
                    {
                        // Same fallback for Passover, using bGreet_4.
                        string sSql = "SELECT count(iItemId) FROM Items WHERE iItemId = " + iItemId.ToString() + " and bGreet_4 = 1";
                        sReturn = _mdb.ExecuteScaler(sSql);
                        sTmp = "<Passover><bActive>" + sReturn + "</bActive></Passover>";
                        sb.Append(sTmp);
                    }
                }

                // Free text is added for every language. When there are no rows, its flag comes
                // from bGreet_5.
                if (FreeText != null)
                {
                    sTmp = FreeText.GetXml();
                }
                else
                {
                    sTmp = "<NewDataSet />";
                }

                if (sTmp != "<NewDataSet />")
                {
                    sTmp = sTmp.Replace("<NewDataSet>", "<NewDataSet><bActive>1</bActive>");
                    sTmp = sTmp.Replace("NewDataSet", "FreeText");
                    sb.Append(sTmp);
                }
                else
                {
                    string sSql = "SELECT count(iItemId) FROM Items WHERE iItemId = " + iItemId.ToString() + " and bGreet_5 = 1";
                    sReturn = _mdb.ExecuteScaler(sSql);
                    sTmp = "<FreeText><bActive>" + sReturn + "</bActive></FreeText>";
                    sb.Append(sTmp);
                }

                // The root element is closed only on the success path.
                sb.Append("</NewDataSet>");
            }
            catch (Exception ex)
            {
                EldeTro.CLogger.LogErr("xmlClientGreetingsList - sXML: " + sXml + " sTmp:" + sTmp, ex);
                sXml = "";
            }

            // Collapses a doubled escape from GetXml of already-escaped text, so "&amp;amp;" shows
            // as "&".
            sb.Replace("&amp;amp;", "&amp;");

            return sb.ToString();
        }

        /// <summary>
        /// Builds and caches the welcome list for one item. Later calls return the cache until
        /// ResetWelcome clears it. A failed query leaves the field null, so the next call tries
        /// again.
        /// </summary>
        private DataSet Welcome(bool HeadOffice, DateTime Date, Int16 ItemId)
        {
            if (_Welcome == null)
            {
                // ClientSMSList holds one statement per category separated by '~'. Every query
                // method fills the same placeholders and then picks its own segment. Welcome uses
                // segment 1.
                string sSQL = _mdb.SQLQuery("ClientSMSList");
                sSQL = sSQL.Replace("@bHeadOffice", HeadOffice ? "1" : "0");
                sSQL = sSQL.Replace("@dtDate", Date.ToString("yyyy-MM-dd"));
                sSQL = sSQL.Replace("@iItemId", ItemId.ToString());
                sSQL = sSQL.Replace("@dtStartAct", Date.ToString("yyyy-MM-dd HH:mm"));

                int iDays, iDaysEsh;
                int iDaySMS, iDaySMSesh;

                // Offsets 0 to 7 exist for mail and SMS separately. A missing, zero or unreadable
                // value defaults to 1 for n = 1 and to 5 otherwise.
                for (int i = 0; i < 8; i++)
                {

                    try { iDays = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTerm_" + i.ToString())); }
                    catch { iDays = 0; }

                    if (iDays == 0) iDays = i == 1 ? 1 : 5;

                    try { iDaySMS = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTermSMS_" + i.ToString())); }
                    catch { iDaySMS = 0; }

                    if (iDaySMS == 0) iDaySMS = i == 1 ? 1 : 5;

                    // The _Esh keys are filled before the plain keys, which are their prefixes. An
                    // unset _Esh value takes the plain value for offset 0.
                    if (i == 0)
                    {
                        try { iDaysEsh = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTerm_" + i.ToString() + "_Esh")); }
                        catch { iDaysEsh = 0; }

                        if (iDaysEsh == 0) iDaysEsh = iDays;

                        try { iDaySMSesh = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTermSMS_" + i.ToString() + "_Esh")); }
                        catch { iDaySMSesh = 0; }

                        if (iDaySMSesh == 0) iDaySMSesh = iDaySMS;

                        sSQL = sSQL.Replace("@iDaysTerm_" + i.ToString() + "_Esh", iDaysEsh.ToString());
                        sSQL = sSQL.Replace("@iSMSDaysTerm_" + i.ToString() + "_Esh", iDaySMSesh.ToString());

                    }

                    sSQL = sSQL.Replace("@iDaysTerm_" + i.ToString(), iDays.ToString());
                    sSQL = sSQL.Replace("@iSMSDaysTerm_" + i.ToString(), iDaySMS.ToString());

                }

                string[] arrSQL = sSQL.Split(Convert.ToChar("~"));

                try
                {
                    bool bMail = false;
                    bool bSms = false;
                    int iRes = 0;
                    bSms = bMail = false;
                    EldeTro.eMailType_t uEmailType = EldeTro.eMailType_t.Welcome;
                    iRes = CLocalMdb.iCheckSendMailSms(_mdb, this._Settings.Token.iMailItemId, uEmailType);
                    // Puts the mail and SMS switches into the welcome statement using the code
                    // table 2, 11 and 12. Any other code writes 0 for both.
                    switch (iRes)
                    {
                        case 2:
                            bMail = true;
                            arrSQL[1] = arrSQL[1].Replace("@bUseMail", "1");
                            arrSQL[1] = arrSQL[1].Replace("@bUseSMS", "0");
                            break;
                        case 11:
                            bSms = true;
                            arrSQL[1] = arrSQL[1].Replace("@bUseMail", "0");
                            arrSQL[1] = arrSQL[1].Replace("@bUseSMS", "1");
                            break;
                        case 12:
                            bSms = true;
                            bMail = true;
                            arrSQL[1] = arrSQL[1].Replace("@bUseMail", "1");
                            arrSQL[1] = arrSQL[1].Replace("@bUseSMS", "1");
                            break;
                        default:
                            arrSQL[1] = arrSQL[1].Replace("@bUseMail", "0");
                            arrSQL[1] = arrSQL[1].Replace("@bUseSMS", "0");
                            break;
                    }

                    // Any positive code runs the query, even one that sets neither switch.
                    if (iRes > 0)
                    {
                        DataSet tmpDs = null;

                        // The clients are read under the parent item of the given item, as found
                        // by Token.GetItem.
                        _Welcome = CLocalMdb.dsGetClientsForGreetings(this._mdb, (int)_Settings.Token.GetItem(ItemId).iParentItemId, EldeTro.eMailType_t.Welcome, arrSQL[1], bMail, bSms);

                        foreach (DataRow dr in _Welcome.Tables[0].Rows)
                        {

                            // The item's agents are loaded once, on the first row, and reused for
                            // every later row.
                            if (tmpDs == null)
                            {
                                // read all agents once

                                tmpDs = this._mdb.ds(string.Format("SELECT iAgentId, iItemId, iAgentType FROM Agents WHERE iItemId = {0}", ItemId));
                            }

                            Int16 iParenyItemId = Convert.ToInt16(dr["iParentItemId"]);
                            int iAgentId = Convert.ToInt32(dr["iAgentId"]);

                            // If the agent query returns no DataSet, the filtering stops and every
                            // row is kept.
                            if (tmpDs == null)
                            {
                                break;
                            }

                            foreach (DataRow drItem in tmpDs.Tables[0].Rows)
                            {
                                // Drops rows whose agent is of type 16 and belongs to the row's
                                // parent item. Agents with a null type are never matched.
                                if (Convert.ToInt32(drItem["iAgentId"]) == iAgentId && Convert.ToInt32(drItem["iItemId"]) == iParenyItemId &&
                               drItem["iAgentType"] != DBNull.Value && Convert.ToInt16(drItem["iAgentType"]) == 16)
                                {
                                    dr.Delete();
                                }
                            }

                        }

                        
                        // Commits the deletions so the marked rows leave the table before it is
                        // cached and rendered.
                        _Welcome.AcceptChanges();

                    }
                }
                catch (Exception ex)
                {
                }
            }
            return _Welcome;
        }

        /// <summary>
        /// Bye-bye version of the cached query. It uses segment 2, queries only when mail or SMS is
        /// on, and removes rows whose agent is of type 1 instead of 16.
        /// </summary>
        public DataSet Byebye(bool HeadOffice, DateTime Date, Int16 ItemId)
        {
            if (_Byebye == null)
            {
                string sSQL = _mdb.SQLQuery("ClientSMSList");
                sSQL = sSQL.Replace("@bHeadOffice", HeadOffice ? "1" : "0");
                sSQL = sSQL.Replace("@dtDate", Date.ToString("yyyy-MM-dd"));
                sSQL = sSQL.Replace("@iItemId", ItemId.ToString());
                sSQL = sSQL.Replace("@dtStartAct", Date.ToString("yyyy-MM-dd HH:mm"));

                int iDays, iDaysEsh;
                int iDaySMS, iDaySMSesh;

                for (int i = 0; i < 8; i++)
                {
                    try { iDays = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTerm_" + i.ToString())); }
                    catch { iDays = 0; }

                    if (iDays == 0) iDays = i == 1 ? 1 : 5;

                    try { iDaySMS = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTermSMS_" + i.ToString())); }
                    catch { iDaySMS = 0; }

                    if (iDaySMS == 0) iDaySMS = i == 1 ? 1 : 5;

                    if (i == 0)
                    {
                        try { iDaysEsh = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTerm_" + i.ToString() + "_Esh")); }
                        catch { iDaysEsh = 0; }

                        if (iDaysEsh == 0) iDaysEsh = iDays;

                        try { iDaySMSesh = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTermSMS_" + i.ToString() + "_Esh")); }
                        catch { iDaySMSesh = 0; }

                        if (iDaySMSesh == 0) iDaySMSesh = iDaySMS;

                        sSQL = sSQL.Replace("@iDaysTerm_" + i.ToString() + "_Esh", iDaysEsh.ToString());
                        sSQL = sSQL.Replace("@iSMSDaysTerm_" + i.ToString() + "_Esh", iDaySMSesh.ToString());
                    }

                    sSQL = sSQL.Replace("@iDaysTerm_" + i.ToString(), iDays.ToString());
                    sSQL = sSQL.Replace("@iSMSDaysTerm_" + i.ToString(), iDaySMS.ToString());
                }

                string[] arrSQL = sSQL.Split(Convert.ToChar("~"));

                try
                {
                    bool bMail = false;
                    bool bSms = false;
                    int iRes;
                    EldeTro.eMailType_t uEmailType = EldeTro.eMailType_t.ByeBye;
                    iRes = CLocalMdb.iCheckSendMailSms(_mdb, this._Settings.Token.iMailItemId, uEmailType);

                    switch (iRes)
                    {
                        case 2:
                            bMail = true;
                            arrSQL[2] = arrSQL[2].Replace("@bUseMail", "1");
                            arrSQL[2] = arrSQL[2].Replace("@bUseSMS", "0");
                            break;
                        case 11:
                            bSms = true;
                            arrSQL[2] = arrSQL[2].Replace("@bUseMail", "0");
                            arrSQL[2] = arrSQL[2].Replace("@bUseSMS", "1");
                            break;
                        case 12:
                            bSms = true;
                            bMail = true;
                            arrSQL[2] = arrSQL[2].Replace("@bUseMail", "1");
                            arrSQL[2] = arrSQL[2].Replace("@bUseSMS", "1");
                            break;
                        default:
                            arrSQL[2] = arrSQL[2].Replace("@bUseMail", "0");
                            arrSQL[2] = arrSQL[2].Replace("@bUseSMS", "0");
                            break;
                    }

                    // An inactive category sets the cache to null, so the next call tries the
                    // check again.
                    if (bMail | bSms)
                    {
                        _Byebye = CLocalMdb.dsGetClientsForGreetings(_mdb, (int)_Settings.Token.GetItem(ItemId).iParentItemId, EldeTro.eMailType_t.ByeBye, arrSQL[2], bMail, bSms);

                        DataSet tmpDs = null;

                        foreach (DataRow dr in _Byebye.Tables[0].Rows)
                        {

                            if (tmpDs == null)
                            {
                                // read all agents once

                                tmpDs = this._mdb.ds(string.Format("SELECT iAgentId, iItemId, iAgentType FROM Agents WHERE iItemId = {0}", ItemId));
                            }

                            Int16 iParenyItemId = Convert.ToInt16(dr["iParentItemId"]);
                            int iAgentId = Convert.ToInt32(dr["iAgentId"]);

                            if (tmpDs == null)
                            {
                                break;
                            }

                            foreach (DataRow drItem in tmpDs.Tables[0].Rows)
                            {
                                // Same matching as for welcome: same agent, the agent's item
                                // equals the row's parent item, and a non-null type. Here the
                                // excluded type is 1.
                                if (Convert.ToInt32(drItem["iAgentId"]) == iAgentId && Convert.ToInt32(drItem["iItemId"]) == iParenyItemId &&
                               drItem["iAgentType"] != DBNull.Value && Convert.ToInt16(drItem["iAgentType"]) == 1)
                                {
                                    dr.Delete();
                                }
                            }

                        }

                        _Byebye.AcceptChanges();
                    }
                    else
                        _Byebye = null;
                }
                catch (Exception ex)
                {
                }
            }

            return _Byebye;
        }

        /// <summary>
        /// Birthday version of the cached query. It uses segment 3, has no agent filter, and no
        /// local catch, so a failure reaches the caller.
        /// </summary>
        public DataSet Birthday(bool HeadOffice, DateTime Date, Int16 ItemId)
        {
            if (_Birthday == null)
            {
                string sSQL = _mdb.SQLQuery("ClientSMSList");
                sSQL = sSQL.Replace("@bHeadOffice", HeadOffice ? "1" : "0");
                sSQL = sSQL.Replace("@dtDate", Date.ToString("yyyy-MM-dd"));
                sSQL = sSQL.Replace("@iItemId", ItemId.ToString());
                sSQL = sSQL.Replace("@dtStartAct", Date.ToString("yyyy-MM-dd HH:mm"));

                int iDays, iDaysEsh;
                int iDaySMS, iDaySMSesh;

                for (int i = 0; i < 8; i++)
                {

                    try { iDays = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTerm_" + i.ToString())); }
                    catch { iDays = 0; }

                    if (iDays == 0) iDays = i == 1 ? 1 : 5;

                    try { iDaySMS = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTermSMS_" + i.ToString())); }
                    catch { iDaySMS = 0; }

                    if (iDaySMS == 0) iDaySMS = i == 1 ? 1 : 5;

                    if (i == 0)
                    {
                        try { iDaysEsh = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTerm_" + i.ToString() + "_Esh")); }
                        catch { iDaysEsh = 0; }

                        if (iDaysEsh == 0) iDaysEsh = iDays;

                        try { iDaySMSesh = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTermSMS_" + i.ToString() + "_Esh")); }
                        catch { iDaySMSesh = 0; }

                        if (iDaySMSesh == 0) iDaySMSesh = iDaySMS;

                        sSQL = sSQL.Replace("@iDaysTerm_" + i.ToString() + "_Esh", iDaysEsh.ToString());
                        sSQL = sSQL.Replace("@iSMSDaysTerm_" + i.ToString() + "_Esh", iDaySMSesh.ToString());
                    }

                    sSQL = sSQL.Replace("@iDaysTerm_" + i.ToString(), iDays.ToString());
                    sSQL = sSQL.Replace("@iSMSDaysTerm_" + i.ToString(), iDaySMS.ToString());
                }

                string[] arrSQL = sSQL.Split(Convert.ToChar("~"));

                bool bMail = false;
                bool bSms = false;

                EldeTro.eMailType_t uEmailType = EldeTro.eMailType_t.BirthDay;

                int iRes = CLocalMdb.iCheckSendMailSms(_mdb, this._Settings.Token.iMailItemId, uEmailType);

                switch (iRes)
                {
                    case 2:
                        bMail = true;
                        arrSQL[3] = arrSQL[3].Replace("@bUseMail", "1");
                        arrSQL[3] = arrSQL[3].Replace("@bUseSMS", "0");
                        break;
                    case 11:
                        bSms = true;
                        arrSQL[3] = arrSQL[3].Replace("@bUseMail", "0");
                        arrSQL[3] = arrSQL[3].Replace("@bUseSMS", "1");
                        break;
                    case 12:
                        bSms = true;
                        bMail = true;
                        arrSQL[3] = arrSQL[3].Replace("@bUseMail", "1");
                        arrSQL[3] = arrSQL[3].Replace("@bUseSMS", "1");
                        break;
                    default:
                        arrSQL[3] = arrSQL[3].Replace("@bUseMail", "0");
                        arrSQL[3] = arrSQL[3].Replace("@bUseSMS", "0");
                        break;
                }

                if (bMail | bSms)
                {
                    // Runs only when mail or SMS is on. Otherwise the cache stays null.
                    _Birthday = CLocalMdb.dsGetClientsForGreetings(_mdb, (int)_Settings.Token.GetItem(ItemId).iParentItemId, uEmailType, arrSQL[3], bMail, bSms);
                }
            }

            return _Birthday;
        }

        /// <summary>
        /// Reminder version of the cached query. It uses segment 8, so the template needs at least
        /// nine segments.
        /// </summary>
        public DataSet Spa(bool HeadOffice, DateTime Date, Int16 ItemId)
        {
            if (_Spa == null)
            {
                string sSQL = _mdb.SQLQuery("ClientSMSList");
                sSQL = sSQL.Replace("@bHeadOffice", HeadOffice ? "1" : "0");
                sSQL = sSQL.Replace("@dtDate", Date.ToString("yyyy-MM-dd"));
                sSQL = sSQL.Replace("@iItemId", ItemId.ToString());
                sSQL = sSQL.Replace("@dtStartAct", Date.ToString("yyyy-MM-dd HH:mm"));

                int iDays, iDaysEsh;
                int iDaySMS, iDaySMSesh;

                for (int i = 0; i < 8; i++)
                {

                    try { iDays = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTerm_" + i.ToString())); }
                    catch { iDays = 0; }

                    if (iDays == 0) iDays = i == 1 ? 1 : 5;

                    try { iDaySMS = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTermSMS_" + i.ToString())); }
                    catch { iDaySMS = 0; }

                    if (iDaySMS == 0) iDaySMS = i == 1 ? 1 : 5;

                    if (i == 0)
                    {
                        try { iDaysEsh = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTerm_" + i.ToString() + "_Esh")); }
                        catch { iDaysEsh = 0; }

                        if (iDaysEsh == 0) iDaysEsh = iDays;

                        try { iDaySMSesh = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTermSMS_" + i.ToString() + "_Esh")); }
                        catch { iDaySMSesh = 0; }

                        if (iDaySMSesh == 0) iDaySMSesh = iDaySMS;

                        sSQL = sSQL.Replace("@iDaysTerm_" + i.ToString() + "_Esh", iDaysEsh.ToString());
                        sSQL = sSQL.Replace("@iSMSDaysTerm_" + i.ToString() + "_Esh", iDaySMSesh.ToString());
                    }

                    sSQL = sSQL.Replace("@iDaysTerm_" + i.ToString(), iDays.ToString());
                    sSQL = sSQL.Replace("@iSMSDaysTerm_" + i.ToString(), iDaySMS.ToString());

                }

                string[] arrSQL = sSQL.Split(Convert.ToChar("~"));

                bool bMail;
                bool bSms;

                EldeTro.eMailType_t uEmailType = EldeTro.eMailType_t.ActvityReminder;

                int iRes = CLocalMdb.iCheckSendMailSms(_mdb, this._Settings.Token.iMailItemId, uEmailType);

                bMail = false;

                // SMS only, for any code above 10. Segment 8 gets no mail or SMS switch
                // substitution.
                bSms = iRes > 10;

                if (bSms)
                {
                    _Spa = CLocalMdb.dsGetClientsForGreetings(_mdb, (int)_Settings.Token.GetItem(ItemId).iParentItemId, uEmailType, arrSQL[8], bMail, bSms);
                }
                else
                {
                    _Spa = null;
                }
            }

            return _Spa;
        }

        /// <summary>
        /// Anniversary version of the cached query. It uses segment 7 with the Marriage type and
        /// the usual switch table.
        /// </summary>
        public DataSet Anniversary(bool HeadOffice, DateTime Date, Int16 ItemId)
        {
            if (_Anniversary == null)
            {
                string sSQL = _mdb.SQLQuery("ClientSMSList");
                sSQL = sSQL.Replace("@bHeadOffice", HeadOffice ? "1" : "0");
                sSQL = sSQL.Replace("@dtDate", Date.ToString("yyyy-MM-dd"));
                sSQL = sSQL.Replace("@iItemId", ItemId.ToString());
                sSQL = sSQL.Replace("@dtStartAct", Date.ToString("yyyy-MM-dd HH:mm"));

                int iDays, iDaysEsh;
                int iDaySMS, iDaySMSesh;

                for (int i = 0; i < 8; i++)
                {

                    try { iDays = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTerm_" + i.ToString())); }
                    catch { iDays = 0; }

                    if (iDays == 0) iDays = i == 1 ? 1 : 5;

                    try { iDaySMS = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTermSMS_" + i.ToString())); }
                    catch { iDaySMS = 0; }

                    if (iDaySMS == 0) iDaySMS = i == 1 ? 1 : 5;

                    if (i == 0)
                    {
                        try { iDaysEsh = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTerm_" + i.ToString() + "_Esh")); }
                        catch { iDaysEsh = 0; }

                        if (iDaysEsh == 0) iDaysEsh = iDays;

                        try { iDaySMSesh = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTermSMS_" + i.ToString() + "_Esh")); }
                        catch { iDaySMSesh = 0; }

                        if (iDaySMSesh == 0) iDaySMSesh = iDaySMS;

                        sSQL = sSQL.Replace("@iDaysTerm_" + i.ToString() + "_Esh", iDaysEsh.ToString());
                        sSQL = sSQL.Replace("@iSMSDaysTerm_" + i.ToString() + "_Esh", iDaySMSesh.ToString());
                    }

                    sSQL = sSQL.Replace("@iDaysTerm_" + i.ToString(), iDays.ToString());
                    sSQL = sSQL.Replace("@iSMSDaysTerm_" + i.ToString(), iDaySMS.ToString());

                }

                string[] arrSQL = sSQL.Split(Convert.ToChar("~"));

                bool bMail = false;
                bool bSms = false;
                int iRes;
                EldeTro.eMailType_t uEmailType = EldeTro.eMailType_t.Marriage;

                iRes = CLocalMdb.iCheckSendMailSms(_mdb, this._Settings.Token.iMailItemId, uEmailType);
                switch (iRes)
                {
                    case 2:
                        bMail = true;
                        arrSQL[7] = arrSQL[7].Replace("@bUseMail", "1");
                        arrSQL[7] = arrSQL[7].Replace("@bUseSMS", "0");
                        break;
                    case 11:
                        bSms = true;
                        arrSQL[7] = arrSQL[7].Replace("@bUseMail", "0");
                        arrSQL[7] = arrSQL[7].Replace("@bUseSMS", "1");
                        break;
                    case 12:
                        bSms = true;
                        bMail = true;
                        arrSQL[7] = arrSQL[7].Replace("@bUseMail", "1");
                        arrSQL[7] = arrSQL[7].Replace("@bUseSMS", "1");
                        break;
                    default:
                        arrSQL[7] = arrSQL[7].Replace("@bUseMail", "0");
                        arrSQL[7] = arrSQL[7].Replace("@bUseSMS", "0");
                        break;
                }

                if (bMail | bSms)
                {
                    _Anniversary = CLocalMdb.dsGetClientsForGreetings(_mdb, (int)_Settings.Token.GetItem(ItemId).iParentItemId, uEmailType, arrSQL[7], bMail, bSms);
                }
                else
                    _Anniversary = null;
            }
            return _Anniversary;
        }

        /// <summary>
        /// Rosh Hashana list for Hebrew tokens only. For other languages the cache stays null. It
        /// runs segment 4 directly through ds, with no send check and no switch placeholders.
        /// </summary>
        public DataSet RoshHashana(bool HeadOffice, DateTime Date, Int16 ItemId)
        {
            if (_RoshHashana == null)
            {
                if (_Settings.Token.eLang == EldeTro.eLang_t.Heb)
                {
                    string sSQL = _mdb.SQLQuery("ClientSMSList");
                    sSQL = sSQL.Replace("@bHeadOffice", HeadOffice ? "1" : "0");
                    sSQL = sSQL.Replace("@dtDate", Date.ToString("yyyy-MM-dd"));
                    sSQL = sSQL.Replace("@iItemId", ItemId.ToString());
                    sSQL = sSQL.Replace("@dtStartAct", Date.ToString("yyyy-MM-dd HH:mm"));

                    int iDays, iDaysEsh;
                    int iDaySMS, iDaySMSesh;

                    for (int i = 0; i < 8; i++)
                    {

                        try { iDays = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTerm_" + i.ToString())); }
                        catch { iDays = 0; }

                        if (iDays == 0) iDays = i == 1 ? 1 : 5;

                        try { iDaySMS = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTermSMS_" + i.ToString())); }
                        catch { iDaySMS = 0; }

                        if (iDaySMS == 0) iDaySMS = i == 1 ? 1 : 5;

                        if (i == 0)
                        {
                            try { iDaysEsh = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTerm_" + i.ToString() + "_Esh")); }
                            catch { iDaysEsh = 0; }

                            if (iDaysEsh == 0) iDaysEsh = iDays;

                            try { iDaySMSesh = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTermSMS_" + i.ToString() + "_Esh")); }
                            catch { iDaySMSesh = 0; }

                            if (iDaySMSesh == 0) iDaySMSesh = iDaySMS;

                            sSQL = sSQL.Replace("@iDaysTerm_" + i.ToString() + "_Esh", iDaysEsh.ToString());
                            sSQL = sSQL.Replace("@iSMSDaysTerm_" + i.ToString() + "_Esh", iDaySMSesh.ToString());

                        }

                        sSQL = sSQL.Replace("@iDaysTerm_" + i.ToString(), iDays.ToString());
                        sSQL = sSQL.Replace("@iSMSDaysTerm_" + i.ToString(), iDaySMS.ToString());
                    }

                    string[] arrSQL = sSQL.Split(Convert.ToChar("~"));
                    _RoshHashana = this._mdb.ds(arrSQL[4]);
                }
            }
            return _RoshHashana;
        }

        /// <summary>
        /// Passover list for Hebrew tokens only. It uses segment 5 and is run directly like the
        /// Rosh Hashana list.
        /// </summary>
        public DataSet Passover(bool HeadOffice, DateTime Date, Int16 ItemId)
        {
            if (_Passover == null)
            {
                if (_Settings.Token.eLang == EldeTro.eLang_t.Heb)
                {
                    string sSQL = _mdb.SQLQuery("ClientSMSList");
                    sSQL = sSQL.Replace("@bHeadOffice", HeadOffice ? "1" : "0");
                    sSQL = sSQL.Replace("@dtDate", Date.ToString("yyyy-MM-dd"));
                    sSQL = sSQL.Replace("@iItemId", ItemId.ToString());
                    sSQL = sSQL.Replace("@dtStartAct", Date.ToString("yyyy-MM-dd HH:mm"));

                    int iDays, iDaysEsh;
                    int iDaySMS, iDaySMSesh;

                    for (int i = 0; i < 8; i++)
                    {

                        try { iDays = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTerm_" + i.ToString())); }
                        catch { iDays = 0; }

                        if (iDays == 0) iDays = i == 1 ? 1 : 5;

                        try { iDaySMS = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTermSMS_" + i.ToString())); }
                        catch { iDaySMS = 0; }

                        if (iDaySMS == 0) iDaySMS = i == 1 ? 1 : 5;

                        if (i == 0)
                        {
                            try { iDaysEsh = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTerm_" + i.ToString() + "_Esh")); }
                            catch { iDaysEsh = 0; }

                            if (iDaysEsh == 0) iDaysEsh = iDays;

                            try { iDaySMSesh = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTermSMS_" + i.ToString() + "_Esh")); }
                            catch { iDaySMSesh = 0; }

                            if (iDaySMSesh == 0) iDaySMSesh = iDaySMS;

                            sSQL = sSQL.Replace("@iDaysTerm_" + i.ToString() + "_Esh", iDaysEsh.ToString());
                            sSQL = sSQL.Replace("@iSMSDaysTerm_" + i.ToString() + "_Esh", iDaySMSesh.ToString());

                        }

                        sSQL = sSQL.Replace("@iDaysTerm_" + i.ToString(), iDays.ToString());
                        sSQL = sSQL.Replace("@iSMSDaysTerm_" + i.ToString(), iDaySMS.ToString());
                    }

                    string[] arrSQL = sSQL.Split(Convert.ToChar("~"));
                    _Passover = this._mdb.ds(arrSQL[5]);
                }
            }
            return _Passover;
        }

        /// <summary>
        /// Free-text list for every language. It uses segment 6 and is run directly, with no send
        /// check.
        /// </summary>
        public DataSet FreeText(bool HeadOffice, DateTime Date, Int16 ItemId)
        {
            if (_FreeText == null)
            {
                string sSQL = _mdb.SQLQuery("ClientSMSList");
                sSQL = sSQL.Replace("@bHeadOffice", HeadOffice ? "1" : "0");
                sSQL = sSQL.Replace("@dtDate", Date.ToString("yyyy-MM-dd"));
                sSQL = sSQL.Replace("@iItemId", ItemId.ToString());
                sSQL = sSQL.Replace("@dtStartAct", Date.ToString("yyyy-MM-dd HH:mm"));
                int iDays, iDaysEsh;
                int iDaySMS, iDaySMSesh;

                for (int i = 0; i < 8; i++)
                {

                    try { iDays = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTerm_" + i.ToString())); }
                    catch { iDays = 0; }

                    if (iDays == 0) iDays = i == 1 ? 1 : 5;

                    try { iDaySMS = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTermSMS_" + i.ToString())); }
                    catch { iDaySMS = 0; }

                    if (iDaySMS == 0) iDaySMS = i == 1 ? 1 : 5;

                    if (i == 0)
                    {
                        try { iDaysEsh = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTerm_" + i.ToString() + "_Esh")); }
                        catch { iDaysEsh = 0; }

                        if (iDaysEsh == 0) iDaysEsh = iDays;

                        try { iDaySMSesh = Convert.ToInt32(_mdb.GetParam(ItemId, "iDaysBeforeTermSMS_" + i.ToString() + "_Esh")); }
                        catch { iDaySMSesh = 0; }

                        if (iDaySMSesh == 0) iDaySMSesh = iDaySMS;

                        sSQL = sSQL.Replace("@iDaysTerm_" + i.ToString() + "_Esh", iDaysEsh.ToString());
                        sSQL = sSQL.Replace("@iSMSDaysTerm_" + i.ToString() + "_Esh", iDaySMSesh.ToString());
                    }

                    sSQL = sSQL.Replace("@iDaysTerm_" + i.ToString(), iDays.ToString());
                    sSQL = sSQL.Replace("@iSMSDaysTerm_" + i.ToString(), iDaySMS.ToString());


                }

                string[] arrSQL = sSQL.Split(Convert.ToChar("~"));
                _FreeText = this._mdb.ds(arrSQL[6]);
            }
            return _FreeText;
        }

        #endregion

        #region [ html substr ]

        /// <summary>
        /// Renders the welcome list as HTML. It returns null while a list is already cached, and
        /// ReWelcomeHtml clears the cache first. Any exception is swallowed and gives null.
        /// </summary>
        public string WelcomeHtml()
        {
            try
            {
                if (_Welcome != null)
                    return null;

                bool bHeadOffice = false;
                short _iDefaultItemId = 0;

                // Chooses the item the same way Load does. A configured default item is used with
                // the head-office flag off. Otherwise the station's own item and head-office flag
                // are used.
                if (_Settings.Token.eHeadOfficeType != EldeTro.eHeadOffice_t.HQ)
                {
                    if ((_Settings.Token.eHeadOfficeType == EldeTro.eHeadOffice_t.New_HQ) || (_Settings.Token.bHeadOfficeStation && !_Settings.Token.Item.bSlave))
                    {
                        _iDefaultItemId = Convert.ToInt16(_mdb.GetParam("iDefaultItemId"));
                    }
                }

                if (_iDefaultItemId > 0)
                {
                    bHeadOffice = false;
                }
                else
                {
                    bHeadOffice = _Settings.Token.bHeadOfficeStation;
                    _iDefaultItemId = _Settings.Token.iItemId;
                }

                return CustomersHtml(Welcome(bHeadOffice, EldeTro.dt.Now(), _iDefaultItemId), bHeadOffice);

            }
            catch (Exception ex)
            {

            }

            return null;
        }

        /// <summary>
        /// Maps each row to a Guest, serializes a GuestList and transforms it with
        /// CrmCustomerList.xsl for the token language. A null DataSet gives a list with no guests.
        /// </summary>
        private string CustomersHtml(DataSet ds, bool HeadOffice)
        {
            List<Guest> _guests = null;

            if (ds != null)
            {
                _guests = ds.Tables[0].AsEnumerable().Select(clients =>
                {
                    // The flag columns may arrive as text or as int, and text counts as 1 only
                    // when it is "1". iLang may be int, short or byte, and each type is read in
                    // its own type.
                    Guest g = new Guest
                    {
                        sFullName = clients.Field<string>("sFullName"),
                        bShowMail = clients["bShowMail"].GetType() == typeof(string)
                                        ? (clients.Field<string>("bShowMail") == "1" ? 1 : 0)
                                        : clients.Field<int>("bShowMail"),
                        iLang = clients["iLang"].GetType() == typeof(int)
                                        ? clients.Field<int>("iLang")
                                        : (clients["iLang"].GetType() == typeof(short)
                                           ? clients.Field<short>("iLang")
                                           : clients.Field<byte>("iLang")),
                        iClientId = clients.Field<int>("iClientId"),
                        iItemId = clients.Field<Int16>("iItemId"),
                        sEmailAdd = clients.Field<string>("sEmailAdd"),
                        bShowSMS = clients["bShowSMS"].GetType() == typeof(string) ?
                           (clients.Field<string>("bShowSMS") == "1" ? 1 : 0)
                                        : clients.Field<int>("bShowSMS"),
                        sTel = clients.Field<string>("sTel")
                    };

                    return g;
                }).ToList<Guest>();
            }

            // The list carries the token language and the head-office flag that the item choice
            // resolved.
            GuestList gl = new GuestList
            {
                Guests = _guests,
                iLang = (Int16)_Settings.Token.iLang,
                bHeadOffice = HeadOffice
            };

            EldeTro.EzSerializer<GuestList> es = new EldeTro.EzSerializer<GuestList>();
            string sXml = es.Serialize(gl);

            //write XML to XmlDocument
            XmlDocument xml_doc = new XmlDocument();
            xml_doc.LoadXml(sXml);

            // Unlike Load, a new transform is compiled on every call and not shared through the
            // settings.
            XslCompiledTransform transform = new XslCompiledTransform();
            string sXslFileName = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "CrmCustomerList.xsl");
            transform.Load(sXslFileName);

            StringWriter stringWriter = new StringWriter(new StringBuilder());
            transform.Transform(xml_doc, null, stringWriter);

            return stringWriter.ToString();
        }

        /// <summary>
        /// Forces a rebuild: clears the cache so WelcomeHtml queries again instead of returning
        /// null.
        /// </summary>
        public string ReWelcomeHtml()
        {
            this.ResetWelcome();
            return this.WelcomeHtml();
        }

        public void ResetWelcome()
        {
            _Welcome = null;
        }

        /// <summary>
        /// Bye-bye counterpart of WelcomeHtml, rendering the Byebye query result for the same
        /// resolved item.
        /// </summary>
        public string ByebyeHtml()
        {
            try
            {
                if (_Byebye != null)
                    return null;

                bool bHeadOffice = false;
                short _iDefaultItemId = 0;

                if (_Settings.Token.eHeadOfficeType != EldeTro.eHeadOffice_t.HQ)
                {
                    if ((_Settings.Token.eHeadOfficeType == EldeTro.eHeadOffice_t.New_HQ) || (_Settings.Token.bHeadOfficeStation && !_Settings.Token.Item.bSlave))
                    {
                        _iDefaultItemId = Convert.ToInt16(_mdb.GetParam("iDefaultItemId"));
                    }
                }

                if (_iDefaultItemId > 0)
                {
                    bHeadOffice = false;
                }
                else
                {
                    bHeadOffice = _Settings.Token.bHeadOfficeStation;
                    _iDefaultItemId = _Settings.Token.iItemId;
                }

                return CustomersHtml(Byebye(bHeadOffice, EldeTro.dt.Now(), _iDefaultItemId), bHeadOffice);

            }
            catch (Exception ex)
            {

            }

            return null;
        }

        /// <summary>
        /// Clears the bye-bye cache and renders a fresh list.
        /// </summary>
        public string ReByebyeHtml()
        {
            this.ResetByebye();
            return this.ByebyeHtml();
        }

        public void ResetByebye()
        {
            _Byebye = null;
        }

        /// <summary>
        /// Birthday counterpart, rendering the Birthday query result for the resolved item.
        /// </summary>
        public string BdayHtml()
        {
            try
            {
                if (_Birthday != null)
                    return null;

                bool bHeadOffice = false;
                short _iDefaultItemId = 0;

                if (_Settings.Token.eHeadOfficeType != EldeTro.eHeadOffice_t.HQ)
                {
                    if ((_Settings.Token.eHeadOfficeType == EldeTro.eHeadOffice_t.New_HQ) || (_Settings.Token.bHeadOfficeStation && !_Settings.Token.Item.bSlave))
                    {
                        _iDefaultItemId = Convert.ToInt16(_mdb.GetParam("iDefaultItemId"));
                    }
                }

                if (_iDefaultItemId > 0)
                {
                    bHeadOffice = false;
                }
                else
                {
                    bHeadOffice = _Settings.Token.bHeadOfficeStation;
                    _iDefaultItemId = _Settings.Token.iItemId;
                }

                return CustomersHtml(Birthday(bHeadOffice, EldeTro.dt.Now(), _iDefaultItemId), bHeadOffice);

            }
            catch (Exception ex)
            {

            }

            return null;
        }

        /// <summary>
        /// Clears the birthday cache and renders a fresh list.
        /// </summary>
        public string ReBdayHtml()
        {
            this.ResetBday();
            return this.BdayHtml();
        }

        public void ResetBday()
        {
            _Birthday = null;
        }

        /// <summary>
        /// Anniversary counterpart, rendering the Anniversary query result for the resolved item.
        /// </summary>
        public string AnniHtml()
        {
            try
            {
                if (_Anniversary != null)
                    return null;

                bool bHeadOffice = false;
                short _iDefaultItemId = 0;

                if (_Settings.Token.eHeadOfficeType != EldeTro.eHeadOffice_t.HQ)
                {
                    if ((_Settings.Token.eHeadOfficeType == EldeTro.eHeadOffice_t.New_HQ) || (_Settings.Token.bHeadOfficeStation && !_Settings.Token.Item.bSlave))
                    {
                        _iDefaultItemId = Convert.ToInt16(_mdb.GetParam("iDefaultItemId"));
                    }
                }

                if (_iDefaultItemId > 0)
                {
                    bHeadOffice = false;
                }
                else
                {
                    bHeadOffice = _Settings.Token.bHeadOfficeStation;
                    _iDefaultItemId = _Settings.Token.iItemId;
                }

                return CustomersHtml(Anniversary(bHeadOffice, EldeTro.dt.Now(), _iDefaultItemId), bHeadOffice);

            }
            catch (Exception ex)
            {
            }

            return null;
        }

        /// <summary>
        /// Clears the anniversary cache and renders a fresh list.
        /// </summary>
        public string ReAnniHtml()
        {
            this.ResetAnni();
            return this.AnniHtml();
        }

        public void ResetAnni()
        {
            _Anniversary = null;
        }

        /// <summary>
        /// Reminder counterpart, rendering the Spa query result, which is non-null only when SMS is
        /// enabled for that type.
        /// </summary>
        public string SpaHtml()
        {
            try
            {
                if (_Spa != null)
                    return null;

                bool bHeadOffice = false;
                short _iDefaultItemId = 0;

                if (_Settings.Token.eHeadOfficeType != EldeTro.eHeadOffice_t.HQ)
                {
                    if ((_Settings.Token.eHeadOfficeType == EldeTro.eHeadOffice_t.New_HQ) || (_Settings.Token.bHeadOfficeStation && !_Settings.Token.Item.bSlave))
                    {
                        _iDefaultItemId = Convert.ToInt16(_mdb.GetParam("iDefaultItemId"));
                    }
                }

                if (_iDefaultItemId > 0)
                {
                    bHeadOffice = false;
                }
                else
                {
                    bHeadOffice = _Settings.Token.bHeadOfficeStation;
                    _iDefaultItemId = _Settings.Token.iItemId;
                }

                return CustomersHtml(Spa(bHeadOffice, EldeTro.dt.Now(), _iDefaultItemId), bHeadOffice);

            }
            catch (Exception ex)
            {
            }

            return null;
        }

        /// <summary>
        /// Clears the reminder cache and renders a fresh list.
        /// </summary>
        public string ReSpaHtml()
        {
            this.ResetSpa();
            return this.SpaHtml();
        }

        public void ResetSpa()
        {
            _Spa = null;
        }

        /// <summary>
        /// Free-text counterpart, rendering the FreeText query result for the resolved item.
        /// </summary>
        public string FTextHtml()
        {
            try
            {
                if (_FreeText != null)
                    return null;

                bool bHeadOffice = false;
                short _iDefaultItemId = 0;

                if (_Settings.Token.eHeadOfficeType != EldeTro.eHeadOffice_t.HQ)
                {
                    if ((_Settings.Token.eHeadOfficeType == EldeTro.eHeadOffice_t.New_HQ) || (_Settings.Token.bHeadOfficeStation && !_Settings.Token.Item.bSlave))
                    {
                        _iDefaultItemId = Convert.ToInt16(_mdb.GetParam("iDefaultItemId"));
                    }
                }

                if (_iDefaultItemId > 0)
                {
                    bHeadOffice = false;
                }
                else
                {
                    bHeadOffice = _Settings.Token.bHeadOfficeStation;
                    _iDefaultItemId = _Settings.Token.iItemId;
                }

                return CustomersHtml(FreeText(bHeadOffice, EldeTro.dt.Now(), _iDefaultItemId), bHeadOffice);

            }
            catch (Exception ex)
            {
            }

            return null;
        }

        /// <summary>
        /// Clears the free-text cache and renders a fresh list.
        /// </summary>
        public string ReFTextHtml()
        {
            this.ResetFText();
            return this.FTextHtml();
        }

        public void ResetFText()
        {
            _FreeText = null;
        }

        /// <summary>
        /// Rosh Hashana counterpart. For a non-Hebrew token the query leaves the cache null, and
        /// the rendered list has no guests.
        /// </summary>
        public string RoshHtml()
        {
            try
            {
                if (_RoshHashana != null)
                    return null;

                bool bHeadOffice = false;
                short _iDefaultItemId = 0;

                if (_Settings.Token.eHeadOfficeType != EldeTro.eHeadOffice_t.HQ)
                {
                    if ((_Settings.Token.eHeadOfficeType == EldeTro.eHeadOffice_t.New_HQ) || (_Settings.Token.bHeadOfficeStation && !_Settings.Token.Item.bSlave))
                    {
                        _iDefaultItemId = Convert.ToInt16(_mdb.GetParam("iDefaultItemId"));
                    }
                }

                if (_iDefaultItemId > 0)
                {
                    bHeadOffice = false;
                }
                else
                {
                    bHeadOffice = _Settings.Token.bHeadOfficeStation;
                    _iDefaultItemId = _Settings.Token.iItemId;
                }

                return CustomersHtml(RoshHashana(bHeadOffice, EldeTro.dt.Now(), _iDefaultItemId), bHeadOffice);

            }
            catch (Exception ex)
            {

            }

            return null;
        }

        /// <summary>
        /// Clears the Rosh Hashana cache and renders a fresh list.
        /// </summary>
        public string ReRoshHtml()
        {
            this.ResetRosh();
            return this.RoshHtml();
        }

        public void ResetRosh()
        {
            _RoshHashana = null;
        }

        /// <summary>
        /// Passover counterpart. Like Rosh Hashana, it gets rows only for a Hebrew token.
        /// </summary>
        public string PassHtml()
        {
            try
            {
                if (_Passover != null)
                    return null;

                bool bHeadOffice = false;
                short _iDefaultItemId = 0;

                if (_Settings.Token.eHeadOfficeType != EldeTro.eHeadOffice_t.HQ)
                {
                    if ((_Settings.Token.eHeadOfficeType == EldeTro.eHeadOffice_t.New_HQ) || (_Settings.Token.bHeadOfficeStation && !_Settings.Token.Item.bSlave))
                    {
                        _iDefaultItemId = Convert.ToInt16(_mdb.GetParam("iDefaultItemId"));
                    }
                }


                if (_iDefaultItemId > 0)
                {
                    bHeadOffice = false;
                }
                else
                {
                    bHeadOffice = _Settings.Token.bHeadOfficeStation;
                    _iDefaultItemId = _Settings.Token.iItemId;
                }

                return CustomersHtml(Passover(bHeadOffice, EldeTro.dt.Now(), _iDefaultItemId), bHeadOffice);

            }
            catch (Exception ex)
            {

            }

            return null;
        }

        /// <summary>
        /// Clears the Passover cache and renders a fresh list.
        /// </summary>
        public string RePassHtml()
        {
            this.ResetPass();
            return this.PassHtml();
        }

        public void ResetPass()
        {
            _Passover = null;
        }

        #endregion
    }
}
