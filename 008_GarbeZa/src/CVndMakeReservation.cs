/*
 * Drives a client-details form shown in a WebBrowser. It validates form fields, fills them from a
 * CClient looked up by id, phone or email, and saves the client when it has changed. Text boxes
 * are found by the id "tb" plus a field name, and validation marks go into a matching element
 * named "Valid" plus the name. m_Client holds the current client and is shared by every method, so
 * each lookup replaces what the previous one loaded, and InsUpdClient saves whatever is held at
 * that moment. A web service exists only in OnLine app mode.
 */
using System;
using System.Windows.Forms;
using System.Data;
using EZdb;
using EldeTro;
using EZMisc;
using CalvoNix;


namespace GarbeZa
{
    public class CVndMakeReservation
    {
        WebBrowser m_WebBrowser;
        CInfoToken _Token;
        CMdb _mdb;
        CWebService _Service;
        CDBInterface _DBInterface;
        /// <summary>
        /// The current client: the Load methods fill it and InsUpdClient saves it.
        /// </summary>
        public EZdb.CClient m_Client;

        public CVndMakeReservation(WebBrowser a_WebBrowser, CInfoToken a_Token, CMdb a_mdb, bool bOnLine)
        {
            m_WebBrowser = a_WebBrowser;
            _Token = a_Token;
            _mdb = a_mdb;
            // Outside OnLine mode _Service stays null, and CDBInterface is given null.
            if (_Token.eAppMode == AppMode.OnLine) _Service = new CWebService(_Token);
            _DBInterface = new CDBInterface(_mdb, _Service);

            m_Client = new EZdb.CClient(_mdb);

        }

        CVndMakeReservation() { }

        public int iClientId
        {
            get
            {
                // Reads m_Client, so it reflects the most recent Fill.
                return m_Client.iClientId;
            }
        }

        /// <summary>
        /// An empty text box puts "*" in its Valid element and returns false; a non-empty box
        /// clears that mark.
        /// </summary>
        bool _tbValidate(string sName)
        {
            bool bRes = true;
            if (m_WebBrowser.Document.GetElementById("tb" + sName).GetAttribute("value").Length == 0)
            {
                m_WebBrowser.Document.GetElementById("Valid" + sName).SetAttribute("InnerHTML", "*");
                bRes = false;
            }
            else
            {
                m_WebBrowser.Document.GetElementById("Valid" + sName).SetAttribute("InnerHTML", "");
            }
            return bRes;
        }

        /// <summary>
        /// An empty email passes. Otherwise the email fails only if it contains '[', ']' or '?'; no
        /// other format check is made.
        /// </summary>
        bool _tbValidateEMail(string sName)
        {
           bool bRes=true;
           string sEmail = m_WebBrowser.Document.GetElementById("tb" + sName).GetAttribute("value");
           if (sEmail.Length > 0)
           {
               bRes = (sEmail.IndexOf("[") == -1);
               if (bRes)
               {
                   bRes = (sEmail.IndexOf("]") == -1);
               }
               if (bRes)
               {
                     bRes = (sEmail.IndexOf("?") == -1);
               }
           }
           return bRes;
        }

        public bool Validate()
        {
            bool bRes = true;
            string sMsg = "";
           
            // Both required fields are checked without stopping at the first failure, so each one
            // gets its own mark.
            if (!_tbValidate("sUserFullName"))
            {
                bRes = false;
            }
            if (!_tbValidate("sPrice"))
            {
                bRes = false;
            }
            if (!bRes)
            {
                sMsg = "* שדה חובה";
            }
            
            // The email is checked only when the required fields pass, so ValidationRemark shows
            // one message at a time.
            if (bRes)
            {
                bRes = _tbValidateEMail("sEmail");
                if (!bRes) sMsg = "כתובת דואר אלקטרוני אינה חוקית";
            }
            // A missing ValidationRemark element is ignored, and the result is returned either
            // way.
            try
            {
                m_WebBrowser.Document.GetElementById("ValidationRemark").SetAttribute("InnerHTML", sMsg);
            }
            catch { }
            return bRes;
        }

        public void InsUpdClient(short iItemId)
        {
            // Nothing is saved unless the client's change level is above zero, and the save is
            // given a null web service. On failure, the client's fields are logged and message 12
            // is shown.
            if (m_Client.iChangeLevel > 0)
            {
                CWebService WebService = null;
                if (!m_Client.InsUpdClient(_Token, _mdb, WebService))
                {
                    CLogger.LogErr("UpdIns Client Failed: sPrice-; sUserFullName-" + m_Client.sFullName + "; sTel-" + m_Client.sTel1 + "; sEmailAdd-" + m_Client.sEmailAdd + "; sFax-" + m_Client.sFax);
                    CMsg.Show(_Token, _mdb.Msg(12, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        public void LoadClientByClientId(short iItemId, int iClientId)
        {
            try
            {
                m_Client.Fill(_DBInterface, iItemId, iClientId);
                // A client id of 0 also passes this check. Any exception below stops the filling
                // and is logged together with the client id.
                if (m_Client.iClientId > -1)
                {

                    HtmlElement hElem=m_WebBrowser.Document.GetElementById("tbsTel2");
                    hElem.SetAttribute("value", m_Client.sTel2.Trim());
                    hElem = m_WebBrowser.Document.GetElementById("tbsTel");
                    // A stored phone of "0" is not shown, so tbsTel keeps whatever it held before.
                    if (m_Client.sTel1.Trim() != "0")
                    {
                        hElem.SetAttribute("value", m_Client.sTel1.Trim());
                    }
                    hElem = m_WebBrowser.Document.GetElementById("tbsEmail");
                    // Stored text may hold "&amp;"; it is turned back into "&" before it is shown.
                    hElem.SetAttribute("value", m_Client.sEmailAdd.Replace("&amp;","&"));
                    hElem = m_WebBrowser.Document.GetElementById("tbsUserFullName");
                    hElem.SetAttribute("value", m_Client.sFullName.Replace("&amp;", "&"));
                    hElem = m_WebBrowser.Document.GetElementById("tbsFax");
                    hElem.SetAttribute("value", m_Client.sFax.Trim());
                    hElem = m_WebBrowser.Document.GetElementById("tbsID");
                    hElem.SetAttribute("value", m_Client.sID.Trim());
                    hElem = m_WebBrowser.Document.GetElementById("chkBlackList");
                    // A blacklisted client triggers message 146 and checks the box; otherwise the
                    // box is cleared. Both steps skip a missing element.
                    if (m_Client.bBlackList)
                    {
                        CMsg.Show(_Token, _mdb.Msg(146, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        if (hElem != null)
                        {
                            hElem.SetAttribute("checked", "true");
                        }
                    }
                    else if (hElem != null)
                    {
                        hElem.SetAttribute("checked", "");
                    }
                    if (m_Client.bVIP)
                    {
                        string s = _mdb.Translate("Note", _Token.eLang) + "! \n";
                        // Word order follows the text direction: left-to-right puts Client before
                        // V.I.P, and right-to-left reverses them.
                        if (_Token.eLangDir == eDir_t.ltr)
                        {
                            s += _mdb.Translate("Client", _Token.eLang) + " " + _mdb.Translate("V.I.P", _Token.eLang);
                        }
                        else
                        {
                            s += _mdb.Translate("V.I.P", _Token.eLang) + " " + _mdb.Translate("Client", _Token.eLang);
                        }
                        CMsg.Show(_Token, s, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    hElem = m_WebBrowser.Document.GetElementById("tbPervReservations");
                    // The history fields are filled only when tbPervReservations exists. A
                    // last-reservation date at or before the 1920 cutoff is shown as empty.
                    if (hElem != null)
                    {
                        hElem.SetAttribute("value", m_Client.iPrevReservations.ToString());
                        hElem = m_WebBrowser.Document.GetElementById("tbLastReservation");
                        if (m_Client.dtLastReservation > Convert.ToDateTime("01/01/1920"))
                        {
                            hElem.SetAttribute("value", m_Client.dtLastReservation.ToShortDateString());
                        }
                        else
                        {
                            hElem.SetAttribute("value", "");
                        }
                        hElem = m_WebBrowser.Document.GetElementById("tbPrevCancelations");
                        hElem.SetAttribute("value", m_Client.iPrevCancelations.ToString());
                    }
                    hElem = m_WebBrowser.Document.GetElementById("tbsAddress");
                    hElem.SetAttribute("value", m_Client.sAddress.Replace("&amp;", "&"));
                    hElem = m_WebBrowser.Document.GetElementById("tbsAddress2");
                    hElem.SetAttribute("value", m_Client.sAddress2.Replace("&amp;", "&"));
                    hElem = m_WebBrowser.Document.GetElementById("tbsZipCode");
                    hElem.SetAttribute("value", m_Client.sZipCode.Replace("&amp;", "&"));
                    hElem = m_WebBrowser.Document.GetElementById("tbsRemark2");
                    hElem.SetAttribute("value", m_Client.sRemark.Replace("&amp;", "&"));
                    if (m_Client.sRemark2 != null)
                    {
                        // sRemark2 holds card data joined by '^': type, encoded card number,
                        // expiry, holder id and an optional fifth part for the CVV. It is used
                        // only when it splits into at least two parts.
                        string[] s = m_Client.sRemark2.Split(Convert.ToChar("^"));
                        if (s.Length > 1)
                        {
                            hElem = m_WebBrowser.Document.GetElementById("ddlCCType");
                            hElem.SetAttribute("value", s[0]);
                            hElem = m_WebBrowser.Document.GetElementById("tbCCNo");
                            string sCreditCard = CStr.DeCode_CreditCardNo(s[1]);
                            // RealValue keeps the full decoded number, whatever the visible value
                            // shows.
                            hElem.SetAttribute("RealValue", sCreditCard);

                            // Call-center users see "**" plus the last four digits, so 123456789
                            // shows as **6789. A number of four digits or fewer shows only "**".
                            if (_Token.eUserPermission == eUserPermission_t.Callcenter)
                            {
                                string sLastDigits = "**";
                                if (sCreditCard.Length > 4)
                                {
                                    sLastDigits += sCreditCard.Substring(sCreditCard.Length - 4);
                                }
                                hElem.SetAttribute("value", sLastDigits);
                            }
                            else
                            {
                                hElem.SetAttribute("value", sCreditCard);
                            }
                            hElem = m_WebBrowser.Document.GetElementById("tbCCExp");
                            hElem.SetAttribute("value", s[2]);
                            hElem = m_WebBrowser.Document.GetElementById("tbCCHolderId");
                            hElem.SetAttribute("value", s[3]);
                            if (s.Length > 4)
                            {
                                hElem = m_WebBrowser.Document.GetElementById("tbsCVV");
                                hElem.SetAttribute("value", s[4]);
                            }
                        }
                    }

                    hElem = m_WebBrowser.Document.GetElementById("ddliLang");
                    hElem.SetAttribute("value", m_Client.iLang.ToString());

                    hElem = m_WebBrowser.Document.GetElementById("chkbNoVat");

                    if (hElem != null)
                    {
                        if (m_Client.bNoVat)
                        {
                            hElem.SetAttribute("checked", "checked");
                        }
                        else
                        {
                            hElem.SetAttribute("checked","");
                        }
                    }



                    hElem = m_WebBrowser.Document.GetElementById("ddliCountryId");

                    // For Hebrew, the country list is set to 1000 plus the id, so id 5 becomes
                    // 1005. If the value then reads back empty, the plain id is set instead.
                    if (_Token.eLang == eLang_t.Heb)
                    {
                        hElem.SetAttribute("value", (1000 + m_Client.iCountryId).ToString());
                        if (hElem.GetAttribute("value") == "")
                        {
                            hElem.SetAttribute("value", m_Client.iCountryId.ToString());
                        }
                    }
                    else
                    {
                        hElem.SetAttribute("value", m_Client.iCountryId.ToString());
                    }


                    // When contacts exist and divContact is on the page, the div is shown. The
                    // list then gets a "select contact" option with value 0, followed by one
                    // option per contact row (full name, client id). With no contacts, the list is
                    // emptied and the div hidden.
                    if (m_Client.dsContacts != null && m_Client.dsContacts.Tables.Count > 0 && m_Client.dsContacts.Tables[0].Rows.Count > 0)
                    {
                        hElem = m_WebBrowser.Document.GetElementById("divContact");
                        if (hElem != null)
                        {
                            m_WebBrowser.Document.InvokeScript("Show", new string[] { "divContact" });
                            hElem = m_WebBrowser.Document.GetElementById("ddl_Contact");
                            m_WebBrowser.Document.InvokeScript("AddOption", new string[] { hElem.Id, _mdb.Translate("select", _Token.eLang) + " " + _mdb.Translate("contact", _Token.eLang), "0" });
                            for (int i = 0; i < m_Client.dsContacts.Tables[0].Rows.Count; i++)
                            {
                                DataRow dr = m_Client.dsContacts.Tables[0].Rows[i];
                                m_WebBrowser.Document.InvokeScript("AddOption", new string[] { hElem.Id, dr["sFullName"].ToString(), dr["iClientId"].ToString() });
                            }
                        }
                    }
                    else
                    {
                        hElem = m_WebBrowser.Document.GetElementById("ddl_Contact");
                        if (hElem != null)
                        {
                            hElem.InnerHtml = "";
                            m_WebBrowser.Document.InvokeScript("Hide", new string[] { "divContact" });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EldeTro.CLogger.LogErr("SetClient.LoadClientByClientId " + iClientId.ToString(), ex);
            }
        }

        public void LoadClientByTel(short iItemId, string sTel, bool bNextClient, string sCallerId)
        {
            // The client is filled here, and when its id is above zero it is filled again and
            // displayed by LoadClientByClientId.
            int iClientId = _mdb.ClientIdByTel(iItemId, sTel);
            m_Client.Fill(_DBInterface, iItemId, iClientId);
            if (m_Client.iClientId > 0)
            {
                // Passes the client's own item id rather than the iItemId argument.
                LoadClientByClientId(m_Client.iItemId, m_Client.iClientId);
            }
        }

        public void LoadClientByEmail(short iItemId, string sEmail)
        {
            int iClientId = 0;
            iClientId = _mdb.ClientIdByEmailAdd(iItemId, sEmail);
            // Only phone, name and fax are written here, and only into empty boxes, so values
            // already typed are kept. The blacklist box can be checked here but is never cleared.
            if (iClientId > 0)
            {
                m_Client.Fill(_DBInterface, iItemId, iClientId);
                HtmlElement hElem = m_WebBrowser.Document.GetElementById("tbsTel");
                if (hElem.GetAttribute("value") == "")
                {
                    hElem.SetAttribute("value", m_Client.sTel1);
                }
                hElem = m_WebBrowser.Document.GetElementById("tbsUserFullName");
                if (hElem.GetAttribute("value") == "")
                {
                    hElem.SetAttribute("value", m_Client.sFullName);
                }
                hElem = m_WebBrowser.Document.GetElementById("tbsFax");
                if (hElem.GetAttribute("value") == "")
                {
                    hElem.SetAttribute("value", m_Client.sFax);
                }
                hElem = m_WebBrowser.Document.GetElementById("chkBlackList");
                if (m_Client.bBlackList)
                {
                    hElem.SetAttribute("checked", "true");
                }
                hElem = m_WebBrowser.Document.GetElementById("tbPervReservations");
                if (hElem != null)
                {
                    hElem.SetAttribute("value", m_Client.iPrevReservations.ToString());
                    hElem = m_WebBrowser.Document.GetElementById("tbLastReservation");
                    if (m_Client.dtLastReservation > Convert.ToDateTime("01/01/1920"))
                    {
                        hElem.SetAttribute("value", m_Client.dtLastReservation.ToShortDateString());
                    }
                    else
                    {
                        hElem.SetAttribute("value", "");
                    }
                    hElem = m_WebBrowser.Document.GetElementById("tbPrevCancelations");
                    hElem.SetAttribute("value", m_Client.iPrevCancelations.ToString());
                }
            }

        }
    }
}
