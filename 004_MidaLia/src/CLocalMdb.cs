/*
 * Imports client records from an XML file, read with its matching .xsd schema, into the client
 * store of the token's parent item. Each row of the dataset's last table becomes a CClient whose
 * name, phones, email, address, dates, IDs, country and status bits are cleaned, with special
 * cases keyed on the token's iItemId. A cascade of SQL lookups on Clients then decides whether the
 * client already exists. In online mode, unmatched clients go to the web service, in batches of 50
 * or one at a time for iItemId 1001, while matched clients of a few item ids get update statements
 * handed to LogExec. Status types missing locally are created through the web service and
 * replicated, and Clients replication starts after the loop in online mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using EldeTro;
using EZMisc;
using EZdb;
using System.Data.SqlClient;
using System.Xml.Schema;

namespace MidaLia
{
    public static partial class CLocalMdb
    {
        /// <summary>
        /// Returns true unless a batch InsUpdClientDetails call returns false or an exception
        /// reaches the outer catch. Once bRc turns false the row loop stops at the next iteration,
        /// so later rows are not processed. The per-client call used for iItemId 1001 returns an id
        /// and never changes bRc.
        /// </summary>
        public static bool ImportClients(CInfoToken _Token, CMdb _mdb)
        {
            bool bRc = true;
            // Most field reads sit in their own empty catch blocks, so a missing column or a
            // failed conversion only leaves that field at its default. Reads outside such blocks,
            // such as those for items 8700 and 8040, end the whole import here on failure.
            try
            {
                EZdb.CClient _Client;
                
                string sFilePath;
                string sTmp = "";
                // The web service object is created once and reused for status-type creation,
                // client inserts and agent inserts throughout the import. HelloWorldServerPath is
                // called before any of those calls.
                EZdb.CWebService ws = new CWebService(_Token);
                ws.HelloWorldServerPath();

                // The path is fixed. The schema path is derived by swapping ".xml" for ".xsd", and
                // the schema is loaded before the data so that ReadXml fills tables with the
                // schema's columns instead of inferring them.
                sFilePath = @"d:\temp\Sheet1.xml";

                DataSet dsClients = new DataSet();
                dsClients.ReadXmlSchema(sFilePath.Replace(".xml", ".xsd"));
                dsClients.ReadXml(sFilePath);

                // The country and status lookups start null and are loaded lazily on the first row
                // that needs them, then reused for every later row.
                DataSet dsCountries = null;
                DataView dvCountries = null;

                DataRow tbRow;
                DataSet dsStatus = null;
                DataView dvStatus = null;
                int iNoReg = dsClients.Tables.Count;
                // Buffer of new clients waiting to be sent. It is flushed when it reaches 50
                // entries and once more after the loop.
                System.Collections.Generic.List<EZdb.CClient> aClients = new List<EZdb.CClient>();
                if (dsClients != null)
                {
                    // Only the last table of the dataset is read. If the dataset has no tables,
                    // the index is -1, the indexer throws, and the outer catch returns false.
                    for (int i = 0; bRc && i < dsClients.Tables[dsClients.Tables.Count - 1].Rows.Count; i++)
                    {
                        tbRow = dsClients.Tables[dsClients.Tables.Count - 1].Rows[i];
                        _Client = new EZdb.CClient(_mdb);
                        // Every string field starts empty so that later Length checks and Replace
                        // calls never meet null. Fields absent from the row keep these defaults.
                        _Client.sEmailAdd = _Client.sTel1 = _Client.sTel2 = _Client.sFax = _Client.sAddress = _Client.sRemark = _Client.sRemark2 = _Client.sID = _Client.sAddress2 = _Client.sZipCode = "";
                        // 1900-01-01 is the "no date" sentinel. Later code tests Year == 1900 to
                        // decide whether dtBirth2 should replace dtBirth.
                        _Client.dtBirth = _Client.dtBirth2 = _Client.dtMarriage = Convert.ToDateTime("1900-01-01");
                        _Client.bVIP = _Client.bBlackList = _Client.bNoNewsLetter = _Client.bNoVat = false;
                        _Client.bActive = true;
                        _Client.iLang = 0;
                        _Client.iFlag = 0;
                        _Client.iCountryId = 0;
                        _Client.iStatus = 0;
                        _Client.dtNoNewsLetter = dt.Now();
                        if(sFilePath == @"d:\temp\WelreDor1.xml")
                        {
                            _Client.iStatus = 16;
                        }
                        #region sGroup
                        // The group label becomes one bit in iStatus. The whole region is wrapped
                        // in an empty catch, so a missing group column leaves iStatus unchanged.
                        string sGroup = "";
                        try
                        {
                            // This loop body runs exactly once, with j = 1.
                            for (int j = 1; j < 2; j++)
	                        {
                                // For item 9285 the group comes from sAgentOrCompny instead of
                                // sGroup: "C" maps to a fixed Hebrew label and anything else means
                                // no group.
                                if (_Token.iItemId == 9285)
                               {
                                   sGroup = tbRow["sAgentOrCompny"].ToString().Trim();
                                    if (sGroup == "C")
                                    {
                                        sGroup = "חברה";
                                    }
                                    else
                                    {
                                        sGroup = "";
                                    }
                                }
                                else
                                {
                                    sGroup = tbRow["sGroup"].ToString().Trim();
                                }
                                    if (sGroup != null && sGroup.Length > 0)
                                    {
                                        // Status types for the parent item are queried only once
                                        // per import. The view is reused for later rows and
                                        // rebuilt only after a new type has been created.
                                        if (dsStatus == null)
                                        {
                                            string sSql = string.Format("select iStatusId, sDesc from ClientStatusTypes where iItemId = {0}", _Token.iParentItemId);
                                            dsStatus = _mdb.ds(sSql);
                                            dvStatus = dsStatus.Tables[0].DefaultView;
                                        }
                                        // These rewrites rename some labels so that they match
                                        // existing status descriptions. Other labels are dropped
                                        // from the status and turned into newsletter or blacklist
                                        // flags instead.
                                        if (sGroup == "סטודנט")
                                        {
                                            sGroup = "סטודנט/חייל";
                                        }
                                        if (sGroup == "הצופן האישי")
                                        {
                                            sGroup = "";
                                        }
                                        if (sGroup == "אורח אסנט")
                                        {
                                            sGroup = "אסנט";
                                        }
                                        // IndexOf makes these three checks substring matches, so
                                        // any label containing the phrase clears the group and
                                        // sets bNoNewsLetter. The second phrase also sets
                                        // bBlackList.
                                        if (sGroup.IndexOf("לא מעוניין") > -1)
                                        {
                                            sGroup = "";
                                            _Client.bNoNewsLetter = true;
                                        }
                                        if (sGroup.IndexOf("רשימה שחורה") > -1)
                                        {
                                            sGroup = "";
                                            _Client.bNoNewsLetter = true;
                                            _Client.bBlackList = true;
                                        }
                                        if (sGroup.IndexOf("תפקיד") > -1)
                                        {
                                            sGroup = "";
                                            _Client.bNoNewsLetter = true;
                                        }
                                        // The label is embedded in a DataView filter expression,
                                        // so single quotes are doubled to keep the string literal
                                        // intact.
                                        dvStatus.RowFilter = "sDesc='" + sGroup.Replace("'", "''") + "'";
                                        // When no status type matches, one is created through the
                                        // web service with id 0, ClientStatusTypes changes from
                                        // the last 10 minutes are replicated, and the table is
                                        // re-queried. If the new row has not yet reached the local
                                        // table, the count stays 0 and this row gets no status
                                        // bit.
                                        if (dvStatus.Count == 0 && sGroup.Length > 0)
                                        {
                                            ws.InsUpdClientStatusType(_Token.iParentItemId, 0, sGroup);
                                            CDoRepl.ReplOneTbl_OnDiferentThread(_Token, "ClientStatusTypes", DateTime.Now.AddMinutes(-10));
                                            string sSql = string.Format("select iStatusId, sDesc from ClientStatusTypes where iItemId = {0}", _Token.iParentItemId);
                                            dsStatus = _mdb.ds(sSql);
                                            dvStatus = dsStatus.Tables[0].DefaultView;
                                            dvStatus.RowFilter = "sDesc='" + sGroup.Replace("'", "''") + "'";
                                        }
                                        if (dvStatus.Count > 0)
                                        {
                                            // iStatusId is used as a bit position. For example,
                                            // iStatusId 3 adds 2^3 = 8, and together with the
                                            // preset 16 that gives iStatus 24.
                                            _Client.iStatus += Convert.ToInt32(Math.Pow(2, Convert.ToInt32(dvStatus[0]["iStatusId"])));
                                        }
                                    }
	                        }
                        }
                        catch
                        {}
                        #endregion
                        #region bNoNewsLetter
                        // The newsletter opt-out column is read per item. For 9285 the text "0"
                        // means opt out, for 9420 a true value means opt out, and for 8130 the
                        // flag is the inverse of bMailingList. For 8130 this overwrites any
                        // opt-out already set by the group labels.
                        if(_Token.iItemId == 9285)
                        {
                            try
                            {
                                if (tbRow["bNoNewsLetter"].ToString().Trim() == "0")
                                {
                                    _Client.bNoNewsLetter = true;
                                }
                            }
                            catch (Exception exc)
                            { }
                        }
                        else
                        if(_Token.iItemId == 9420)
                        {
                            try
                            {
                                if (Convert.ToBoolean(tbRow["bNoNewsLetter"]))
                                {
                                    _Client.bNoNewsLetter = true;
                                }
                            }
                            catch (Exception exc)
                            { }
                        }
                        else
                            if (_Token.iItemId == 8130)
                            {
                                try
                                {
                                    bool bMailingList = true;
                                    bMailingList = Convert.ToBoolean(tbRow["bMailingList"]);
                                    _Client.bNoNewsLetter = !bMailingList;
                                }
                                catch (Exception exc) { }
                            }

                        #endregion
                        #region sFullName
                        // The full name is built from first and last name joined by a space and
                        // trimmed, so a row with only a last name gives just that name.
                        string sFirstName = "";
                        string sLastName = "";
                        try
                        {
                            sFirstName = tbRow["sFirstName"].ToString().Trim();
                        }
                        catch
                        { }
                        try
                        {
                            sLastName = tbRow["sLastName"].ToString().Trim();
                        }
                        catch
                        { }
                        if (sFirstName == null) sFirstName = "";
                        if (sLastName == null) sLastName = "";
                        _Client.sFullName = (sFirstName + " " + sLastName).Trim();
                        // The sFullName column is used only when first and last name are both
                        // empty. A failed read leaves the name empty.
                        if (_Client.sFullName.Length==0)
                        try
                        {
                            _Client.sFullName = tbRow["sFullName"].ToString().Trim();
                        }
                        catch
                        {
                            _Client.sFullName = "";
                        }
                        // A one-character name is treated as a placeholder and cleared. The next
                        // lines strip two fixed Hebrew markers and any empty parentheses left
                        // behind by them.
                        if (_Client.sFullName.Length==1)
                        {
                            _Client.sFullName = "";
                        }
                        _Client.sFullName = _Client.sFullName.Replace("(כלה)", "");
                        _Client.sFullName = _Client.sFullName.Replace("(חתן)", "");
                        _Client.sFullName = _Client.sFullName.Replace("()", "");
                        // A name written as two identical halves around "/" collapses to one half,
                        // so "Dan/Dan" becomes "Dan". Only the first two parts are compared, and a
                        // name with nothing after the slash compares against an empty string and
                        // stays unchanged.
                        if (_Client.sFullName.IndexOf("/")>-1)
                        {
                            try
                            {
                                 string[] s = _Client.sFullName.Split(Convert.ToChar("/"));
                                 if (s[0] == s[1])
                                 {
                                     _Client.sFullName = s[0];
                                 }
                            }
                            catch
                            { }
                        }
                        // For item 10305 the name text carries a hash id before the first space.
                        // For example, "123 John@Smith" yields sHashClientId "123" and name "John
                        // Smith". Double spaces are collapsed first so that the first space really
                        // ends the id.
                        if (_Token.iItemId == 10305)
                        {
                            _Client.sFullName = _Client.sFullName.Replace("  ", " ");
                            int iPos = _Client.sFullName.IndexOf(" ");
                            if (iPos > -1)
                            {
                                string sHashId = _Client.sFullName.Substring(0, iPos);
                                string sFullNameHash = _Client.sFullName.Substring(iPos + 1);
                                _Client.sFullName = sFullNameHash.Replace("@", " ");
                                _Client.sHashClientId = sHashId;
                            }
                        }
                        // A non-empty sFullName2 value is prefixed to the name, so "Acme" and
                        // "Dan" give "Acme - Dan". When there is no name yet, it becomes the name
                        // on its own.
                        string sCompany;
                        sCompany = "";
                        try
                        {
                            sCompany = tbRow["sFullName2"].ToString().Trim();
                        }
                        catch
                        { }
                        if (sCompany.Length > 0)
                        {
                            if(_Client.sFullName == "")
                            {
                                _Client.sFullName = sCompany;
                            }
                            else
                            {
                                _Client.sFullName = sCompany + " - " + _Client.sFullName;
                            }
                        }

                        // For item 8700 the phone stands in for a missing name. This read is not
                        // wrapped, so a missing sTel1 column ends the import through the outer
                        // catch.
                        if (_Token.iItemId == 8700)
                        {
                            if (_Client.sFullName == "")
                            {
                                _Client.sFullName = tbRow["sTel1"].ToString().Trim();
                            }
                        }

                        // sCompany is only read here. It is prefixed to the name later, and only
                        // for clients that are new and sent in online mode.
                        string sCompanyClient;
                        sCompanyClient = "";
                        try
                        {
                            sCompanyClient = tbRow["sCompany"].ToString().Trim();
                        }
                        catch
                        {
                            sCompanyClient = "";
                        }
                        #endregion
                        if (_Client.sFullName == null || _Client.sFullName == "")
                        {
                            if (_Token.iItemId == 8040)
                            {
                                _Client.sFullName = tbRow["sEMailAdd"].ToString().Trim();
                                try
                                {
                                    int iPosEmail = _Client.sFullName.IndexOf("@");
                                    if (iPosEmail > -1)
                                    {
                                        _Client.sFullName = _Client.sFullName.Substring(0, iPosEmail);
                                    }
                                }
                                catch
                                { }
                            }
                        }
                        // Rows whose name is still empty after every fallback are skipped
                        // entirely: they are neither matched nor imported.
                        if (_Client.sFullName.Length > 0)
                        {
                            #region sTel1
                            try
                            {
                                // "T" characters are removed, and a ";" or "/" splits two numbers
                                // into sTel1 and sTel2, with only the first two parts kept. A
                                // value with nothing after the separator still fills both fields,
                                // the second with an empty string.
                                _Client.sTel1 = tbRow["sTel1"].ToString().Trim();
                                _Client.sTel1 = _Client.sTel1.Replace("T", "");
                                if (_Client.sTel1.IndexOf(";") > -1)
                                {
                                    string[] s = _Client.sTel1.Split(Convert.ToChar(";"));
                                    _Client.sTel1 = s[0];
                                    _Client.sTel2 = s[1];
                                }
                                if (_Client.sTel1.IndexOf("/") > -1)
                                {
                                    string[] s = _Client.sTel1.Split(Convert.ToChar("/"));
                                    _Client.sTel1 = s[0];
                                    _Client.sTel2 = s[1];
                                }
                                // Local numbers missing their leading zero get it back. A 9-digit
                                // value starting 50, 52, 54 or 57, such as "501234567", becomes
                                // "0501234567". An 8-digit value starting 2, 3, 4, 8 or 9, such as
                                // "31234567", becomes "031234567". sTel2 gets only the 9-digit
                                // rule.
                                if (_Client.sTel1.Length == 9)
                                {
                                    if (_Client.sTel1.Substring(0, 2) == "52" || _Client.sTel1.Substring(0, 2) == "50" || _Client.sTel1.Substring(0, 2) == "54" || _Client.sTel1.Substring(0, 2) == "57")
                                    {
                                        _Client.sTel1 = "0" + _Client.sTel1;
                                    }
                                }
                                else
                                if (_Client.sTel1.Length == 8)
                                {
                                    if (_Client.sTel1.Substring(0, 1) == "8" || _Client.sTel1.Substring(0, 1) == "9" || _Client.sTel1.Substring(0, 1) == "4" || _Client.sTel1.Substring(0, 1) == "2" || _Client.sTel1.Substring(0, 1) == "3")
                                    {
                                        _Client.sTel1 = "0" + _Client.sTel1;
                                    }
                                }
                                if (_Client.sTel2.Length == 9)
                                {
                                    if (_Client.sTel2.Substring(0, 2) == "52" || _Client.sTel2.Substring(0, 2) == "50" || _Client.sTel2.Substring(0, 2) == "54" || _Client.sTel2.Substring(0, 2) == "57")
                                    {
                                        _Client.sTel2 = "0" + _Client.sTel2;
                                    }
                                }

                            }
                            catch
                            { }
                            // A single character or "0" counts as a placeholder and is cleared.
                            // The same rule is applied to fax, email, address, zip code and ID
                            // below.
                            if (_Client.sTel1.Length == 1 || _Client.sTel1 == "0")
                            {
                                _Client.sTel1 = "";
                            }
                            // The sTel2 column is consulted only when splitting sTel1 did not
                            // already produce a second number.
                            if (_Client.sTel2 == null || _Client.sTel2.Length == 0)
                            {
                                try
                                {
                                    _Client.sTel2 = tbRow["sTel2"].ToString().Trim();
                                    _Client.sTel2 = _Client.sTel2.Replace("T", "");
                                }
                                catch
                                { }

                                if (_Client.sTel2.Length == 1 || _Client.sTel2 == "0")
                                {
                                    _Client.sTel2 = "";
                                }
                            }
                            // The phone fields are kept packed: a lone second number moves into
                            // sTel1. The same shift is repeated after sTel3 has had a chance to
                            // fill sTel2.
                            if (_Client.sTel1.Length == 0 && _Client.sTel2.Length > 0)
                            {
                                _Client.sTel1 = _Client.sTel2;
                                _Client.sTel2 = "";
                            }
                            string sTel3 = "";
                            try
                            {
                                sTel3 = tbRow["sTel3"].ToString().Trim();
                            }
                            catch
                            { }
                            // sTel3 is used only to fill an empty sTel2.
                            if (sTel3.Length > 0 && _Client.sTel2.Length == 0)
                            {
                                _Client.sTel2 = sTel3;
                            }
                            
                            if (_Client.sTel2.Length > 0 && _Client.sTel1.Length == 0)
                            {
                                _Client.sTel1 = _Client.sTel2;
                                _Client.sTel2 = "";
                            }

                            // With all three phones present, sTel3 replaces sTel2 if it has more
                            // digits. For example, sTel2 "050-123" has 6 digits and sTel3
                            // "0501234567" has 10, so sTel3 wins.
                            if (_Client.sTel1.Length > 0 && _Client.sTel2.Length > 0 && sTel3.Length > 0)
                            {
                                string sTmpSTel2 = "";
                                sTmpSTel2 = System.Text.RegularExpressions.Regex.Replace(_Client.sTel2, "[^0-9]", "");
                                if (System.Text.RegularExpressions.Regex.Replace(sTel3, "[^0-9]", "").Length > sTmpSTel2.Length)
                                {
                                    _Client.sTel2 = sTel3;
                                }
                            }

                            // Every character of sTel1 other than a digit, "-" or "/" is removed.
                            // Scanning from the end, each offending character is replaced
                            // everywhere by "*", and all "*" are dropped afterwards. Because the
                            // replacement keeps the length unchanged, the index stays valid. For
                            // example, "(03) 123-4567" becomes "03123-4567".
                            string sTmpSTel = _Client.sTel1;
                            for (int j = 0; j < sTmpSTel.Length; j++)
                            {
                                string s1 = sTmpSTel.Substring(sTmpSTel.Length - 1 - j, 1);
                                if (Convert.ToChar(s1) < Convert.ToChar("0") || Convert.ToChar(s1) > Convert.ToChar("9"))
                                {
                                    if (s1 != "-" && s1 != "/")
                                    {
                                        sTmpSTel = sTmpSTel.Replace(Convert.ToChar(s1).ToString(), "*");
                                    }
                                }
                            }
                            sTmpSTel = sTmpSTel.Replace("*", "");
                            if (sTmpSTel != _Client.sTel1)
                            {
                                _Client.sTel1 = sTmpSTel;
                            }
                            #endregion
                            #region sFax sEmailAddress
                            try
                            {
                               _Client.sFax = tbRow["sFax"].ToString().Trim();
                            }
                            catch
                            {
                            }
                            if (_Client.sFax.Length == 1 || _Client.sFax == "0")
                            {
                                _Client.sFax = "";
                            }
                            // The sEMailAdd column is read first. For item 9351 it is overwritten
                            // by sEMailAddress when that column exists.
                            try
                            {
                                _Client.sEmailAdd = tbRow["sEMailAdd"].ToString().Trim();
                            }
                            catch
                            {
                            }
                            if (_Token.iItemId == 9351)
                            {
                                try
                                {
                                    _Client.sEmailAdd = tbRow["sEMailAddress"].ToString().Trim();
                                }
                                catch
                                {
                                }
                            }
                            _Client.sEmailAdd = _Client.sEmailAdd.Replace("<", "");
                            _Client.sEmailAdd = _Client.sEmailAdd.Replace(">", "");
                            if (_Client.sEmailAdd.Length == 1 || _Client.sEmailAdd == "0")
                            {
                                _Client.sEmailAdd = "";
                            }
                            if (_Client.sEmailAdd.IndexOf("@") == -1)
                            {
                                _Client.sEmailAdd = ""; 
                            }
                            if (_Client.sEmailAdd.IndexOf(",") > -1)
                            {
                                _Client.sEmailAdd = _Client.sEmailAdd.Replace(",", ";");
                            }
                            if (_Client.sFullName.Length == 0 && _Client.sEmailAdd.Length > 5)
                            {
                                int iPosName; 
                                iPosName = _Client.sEmailAdd.IndexOf("@");
                                if (iPosName > 0)
                                {
                                    _Client.sFullName = _Client.sEmailAdd.Substring(0, iPosName);
                                }
                            }
                            #endregion
                            #region sAddress, sCity
                            // The literal ",.," is removed from the address. An empty sAddress
                            // falls back to the sAddress1 column, with the same placeholder rule
                            // applied.
                            try
                            {
                                _Client.sAddress = tbRow["sAddress"].ToString().Trim();
                                if (_Client.sAddress.Length == 1 || _Client.sAddress == "0")
                                {
                                    _Client.sAddress = "";
                                }
                                _Client.sAddress = _Client.sAddress.Replace(",.,", "");
                            }
                            catch
                            {
                            }
                            if (_Client.sAddress == "")
                            {
                                try
                                {
                                    _Client.sAddress = tbRow["sAddress1"].ToString().Trim();
                                    if (_Client.sAddress.Length == 1 || _Client.sAddress == "0")
                                    {
                                        _Client.sAddress = "";
                                    }
                                }
                                catch
                                {
                                }
                            }

                            try
                            {
                                _Client.sAddress2 = tbRow["sAddress2"].ToString().Trim();
                            }
                            catch
                            {
                            }
                            if (_Client.sAddress2.Length == 1 || _Client.sAddress2 == "0")
                            {
                                _Client.sAddress2 = "";
                            }
                            // sAddress2 is moved or appended into sAddress, so after this step
                            // sAddress2 is always empty. For example, "Main 5" plus "Apt 2" gives
                            // sAddress "Main 5 Apt 2".
                            if (_Client.sAddress.Length == 0 && _Client.sAddress2.Length > 0)
                            {
                                _Client.sAddress = _Client.sAddress2;
                                _Client.sAddress2 = "";
                            }
                            else if (_Client.sAddress.Length > 0 && _Client.sAddress2.Length > 0)
                            {
                                _Client.sAddress = _Client.sAddress + " " + _Client.sAddress2;
                                _Client.sAddress2 = "";
                            }
                            if(_Client.sAddress2 == "City")
                            {
                                _Client.sAddress2 = "";
                            }
                                string sCity = "";
                                try
                                {
                                    sCity = tbRow["sCity"].ToString().Trim();
                                }
                                catch
                                { }
                                // Because sAddress2 was emptied above, a non-empty city always
                                // lands in sAddress2.
                                if (sCity.Length > 0)
                                {
                                    if (_Client.sAddress2.Length == 0)
                                    {
                                        _Client.sAddress2 = sCity;
                                    }
                                    else
                                    {
                                        _Client.sAddress = _Client.sAddress + " " + sCity;
                                    }
                                }
                            #endregion
                            #region bBlackList, bVIP
                            try
                            {
                                // A blacklist already set by the group labels is kept. Otherwise
                                // the bBlackList column is converted, and a missing column or a
                                // value that cannot be converted leaves it false. bVIP follows the
                                // same rule.
                                if (!_Client.bBlackList)
                                {
                                    _Client.bBlackList = Convert.ToBoolean(tbRow["bBlackList"]);
                                }
                            }
                            catch { }
                            try
                            {
                                _Client.bVIP = Convert.ToBoolean(tbRow["bVIP"]);
                            }
                            catch
                            {}
                            #endregion
                            #region sGender
                            string sGender = "";
                            try
                            {
                                sGender = tbRow["sGender"].ToString().Trim();
                            }
                            catch
                            {}
                            // The gender adds a bit to iFlag: 1 for the male forms and 2 for the
                            // female forms, accepting English M/F and the listed Hebrew forms. Any
                            // other value adds nothing.
                            switch (sGender)
                            {
                                case "ז":
                                case "M":
                                case "גבר":
                                case "זכר":
                                    _Client.iFlag += 1;
                                    break;
                                case "נ":
                                case "F":
                                case "אשה":
                                case "נקבה":
                                    _Client.iFlag += 2;
                                    break;
                                default:
                                    break;
                            }

                            #endregion
                            try
                            {
                                _Client.sZipCode = tbRow["sZipCode"].ToString().Trim();
                            }
                            catch
                            {}
                            // Placeholders are cleared, "[" is stripped, and the literal
                            // "PostalCode" is discarded.
                            if (_Client.sZipCode.Length==1 || _Client.sZipCode == "0")
                            {
                                _Client.sZipCode = "";
                            }
                            _Client.sZipCode = _Client.sZipCode.Replace("[", "");
                            if (_Client.sZipCode == "PostalCode")
                            {
                                _Client.sZipCode = "";
                            }
                            #region dtBirth, dtMarriage
                            bool bParseDate;
                            bParseDate = false;
                            // Only item 1876 re-parses the birth date as day/month/year.
                            bParseDate = (_Token.iItemId == 1876);
                            try
                            {
                                // The first attempt converts dtBirth with Convert.ToDateTime under
                                // the current culture. If it fails, the 1900 sentinel stays.
                                _Client.dtBirth = Convert.ToDateTime(tbRow["dtBirth"].ToString().Trim());
                            }
                            catch
                            {}
                            if (bParseDate)
                            {
                                string sBday = "";
                                try
                                {
                                    sBday = tbRow["dtBirth"].ToString().Trim();
                                }
                                catch
                                { }
                                if (sBday == null)
                                {
                                    sBday = "";
                                }
                                if (sBday.Length > 0)
                                {
                                    try
                                    {
                                        // The day/month/year text is rebuilt as zero-padded
                                        // month/day/year. For example, "5/3/1980" becomes
                                        // "03/05/1980". This relies on Convert.ToDateTime reading
                                        // the month first under the current culture. A value with
                                        // fewer than three parts throws, and the catch keeps the
                                        // earlier result.
                                        string[] s = sBday.Split(Convert.ToChar("/"));
                                        string sMonth = s[1];
                                        if (sMonth.Length == 1)
                                        {
                                            sMonth = "0" + sMonth;
                                        }
                                        string sDay = s[0];
                                        if (sDay.Length == 1)
                                        {
                                            sDay = "0" + sDay;
                                        }
                                        string sYear = s[2];
                                        sBday = sMonth + "/" + sDay + "/" + sYear;
                                        _Client.dtBirth = Convert.ToDateTime(sBday);
                                    }
                                    catch
                                    { }
                                }
                            }
                            try
                            {
                                _Client.dtBirth2 = Convert.ToDateTime(tbRow["dtBirth2"].ToString().Trim());
                            }
                            catch
                            {}
                            // If no birth date was found, a valid dtBirth2 is promoted into
                            // dtBirth and dtBirth2 is reset to the sentinel.
                            if (_Client.dtBirth.Year == 1900)
                            {
                                if (_Client.dtBirth2.Year != 1900)
                                {
                                    _Client.dtBirth = _Client.dtBirth2;
                                    _Client.dtBirth2 = Convert.ToDateTime("1900-01-01");
                                }
                            }
                            
                            try
                            {
                                string sMarriageDate = "";
                                // Item 9042 reads the marriage date from a column spelled
                                // dtMerriage.
                                if (_Token.iItemId == 9042)
                                {
                                    sMarriageDate = tbRow["dtMerriage"].ToString().Trim();
                                }
                                else
                                {
                                    sMarriageDate = tbRow["dtMarriage"].ToString().Trim();
                                }
                                if (sMarriageDate.Length > 0)
                                {
                                    // Dots become slashes, and a date with only two parts gets
                                    // year 2000 appended. For example, "12.05" becomes
                                    // "12/05/2000". A conversion failure leaves the sentinel in
                                    // place.
                                    sMarriageDate = sMarriageDate.Replace(".", "/");
                                    if (sMarriageDate.Split(Convert.ToChar("/")).Length == 2)
                                    {
                                        sMarriageDate = sMarriageDate + "/2000";
                                    }
                                    _Client.dtMarriage = Convert.ToDateTime(sMarriageDate);
                                }
                            }
                            catch
                            {}
                            #endregion
                            #region iLang
                            try
                            {
                                // For item 7884 a positive language code is shifted down by one,
                                // so 2 becomes 1. A missing or non-numeric column gives 0. A
                                // country match further down can still set iLang to 1.
                                _Client.iLang = Convert.ToInt16(tbRow["iLang"].ToString().Trim());
                                if(_Token.iItemId == 7884 && _Client.iLang >0)
                                {
                                    _Client.iLang = (short) (_Client.iLang - 1);
                                }
                            }
                            catch
                            {
                                _Client.iLang = 0;
                            }
                            #endregion
                            #region sRemark
                            try
                            {
                                _Client.sRemark = tbRow["sRemark"].ToString().Trim();
                                // Line breaks inside sRemark become spaces, while the extra
                                // remarks from sRemark1 to sRemark4 are appended on new lines. A
                                // remark of "0" counts as a placeholder.
                                _Client.sRemark = _Client.sRemark.Replace("\r\n", " ");
                            }
                            catch
                            {}
                            if (_Client.sRemark == "0")
                            {
                                _Client.sRemark = "";
                            }
                            for (int j = 1; j < 5; j++)
                            {
                                string sTmpRemark = "";
                                try
                                {
                                    sTmpRemark = tbRow["sRemark" + j.ToString()].ToString().Trim();
                                }
                                catch
                                {
                                    sTmpRemark = "";
                                }

                                if (sTmpRemark == null)
                                {
                                    sTmpRemark = "";
                                }
                                if (sTmpRemark.Length > 0)
                                {
                                    if (_Client.sRemark.Length > 0)
                                    {
                                        _Client.sRemark = _Client.sRemark + "\n" + sTmpRemark;
                                    }
                                    else
                                    {
                                        _Client.sRemark = sTmpRemark;
                                    }
                                }
                            }

                            // Item 9351 drops all remarks.
                            if (_Token.iItemId == 9351)
                            {
                                _Client.sRemark = "";
                            }

                            // For item 9285 a non-empty sCompNo replaces all remarks collected
                            // above with one line built from a fixed Hebrew prefix and the number.
                            if (_Token.iItemId == 9285)
                            {
                                string sCompNo = "";
                                try
                                {
                                    sCompNo = tbRow["sCompNo"].ToString().Trim();
                                    if (sCompNo.Length > 0)
                                    {
                                        _Client.sRemark = "מס. חברה: " + sCompNo;
                                    }
                                }
                                catch
                                {

                                }
                            }

                            #endregion
                            #region sID
                            // The ID is taken from sID, then sHPNumber, then sID2, using the first
                            // value that is not a placeholder. If all three are empty, _Client.sID
                            // keeps its empty default.
                            string sID = "";
                            try
                            {
                                sID = tbRow["sID"].ToString().Trim();
                            }
                            catch
                            {}
                            if (sID == null) sID = "";
                            if (sID.Length == 1 || sID == "0")
                            {
                                sID = "";
                            }
                            if(sID.Length == 0)
                            {
                                try
                                {
                                    sID = tbRow["sHPNumber"].ToString().Trim();
                                }
                                catch
                                { }
                                if (sID == null)
                                    sID = "";
                                if (sID.Length == 1 || sID == "0")
                                {
                                    sID = "";
                                }
                            }
                            if (sID.Length > 0)
                            {
                                _Client.sID = sID;
                            }
                            if (sID.Length == 0)
                            {
                                try
                                {
                                   sID = tbRow["sID2"].ToString().Trim();
                                }
                                catch
                                { }
                                if (sID == null)
                                    sID = "";
                                if (sID.Length == 1 || sID == "0")
                                {
                                    sID = "";
                                }
                            }
                            if (sID.Length > 0)
                            {
                                _Client.sID = sID;
                            }
                            #endregion
                            #region sHashClientId
                            // Item 9876 reads the hash from sHashNo, and other items read it from
                            // sHashId. The value is not trimmed. A non-empty value overrides any
                            // hash id split from the name for item 10305.
                            string sHashClientId = "";
                            try
                            {
                                if (_Token.iItemId == 9876)
                                {
                                    sHashClientId = tbRow["sHashNo"].ToString();
                                }
                                else
                                {
                                    sHashClientId = tbRow["sHashId"].ToString();
                                }
                            }
                            catch
                            { }
                            if (sHashClientId != null && sHashClientId.Length > 0)
                            {
                                _Client.sHashClientId = sHashClientId;
                            }
                            #endregion
                            #region sTitle
                            string sTitle = "";
                            try
                            {
                                sTitle = tbRow["sTitle"].ToString();
                            }
                            catch
                            { }
                            // sTitle is assigned only when non-empty, so it can remain null here.
                            // It is set to "" before an online insert.
                            if (sTitle != null && sTitle.Length > 0)
                            {
                                _Client.sTitle = sTitle;
                            }
                            #endregion
                            string sCountry = "";
                            try
                            {
                                sCountry = tbRow["sCountry"].ToString().Trim();
                                // "usa" and "u.s.a", in any letter case, are normalised to "United
                                // States" so that they can match a country description. The
                                // literal "Country" is discarded.
                                if (sCountry.ToLower() == "usa" || sCountry.ToLower() == "u.s.a")
                                {
                                    sCountry = "United States";
                                }
                            }
                            catch
                            {
                            }
                            if (sCountry == "Country")
                            {
                                sCountry = "";
                            }
                            if (sCountry.Length > 0)
                            {
                                // The countries file is loaded once, from a fixed path and its
                                // .xsd, and its second table is used. If loading fails after
                                // dsCountries has been created, dvCountries stays null and no
                                // later row retries, so country matching is silently skipped.
                                if (dsCountries == null)
                                {
                                    try
                                    {
                                        String sCountryPathFile = @"D:\Temp\Countries.xml";
                                        sCountryPathFile = @"D:\Temp\Countries.xml";

                                        dsCountries = new DataSet();
                                        dsCountries.ReadXmlSchema(sCountryPathFile.Replace(".xml", ".xsd"));
                                        dsCountries.ReadXml(sCountryPathFile);
                                        dvCountries = dsCountries.Tables[1].DefaultView;
                                    }
                                    catch
                                    {
                                        
                                    }
                                }
                                if (dvCountries != null)
                                {
                                    // The value is matched first as a two-letter code and then as
                                    // a description. In the code match, iCountryId 109 is stored
                                    // as 0. Any matched country other than "IL" forces iLang to 1,
                                    // overriding the iLang column.
                                    dvCountries.RowFilter = "sAlpha2Code='" + sCountry.Replace("'", "''") + "'";
                                    if (dvCountries.Count > 0)
                                    {
                                        _Client.iCountryId = Convert.ToInt16(dvCountries[0]["iCountryId"]);
                                        if (_Client.iCountryId == 109)
                                        {
                                            _Client.iCountryId = 0;
                                        }
                                        if (sCountry != "IL")
                                        {
                                            _Client.iLang = 1;
                                        }
                                    }
                                    else
                                    {
                                        dvCountries.RowFilter = "sDesc='" + sCountry.Replace("'","''") + "'";
                                        if (dvCountries.Count > 0)
                                        {
                                            _Client.iCountryId = Convert.ToInt16(dvCountries[0]["iCountryId"]);
                                            if (sCountry != "IL")
                                            {
                                                _Client.iLang = 1;
                                            }
                                        }
                                    }
                                }
                            }


                            
                            

                            if (_Client.sFullName.Length > 0)
                            {
                                bool bFound = false;
                                string sSql;
                                int iClientFoundId = 0;
                                #region sEmailAdd. sFullName, sTel1
                                // Existing clients are matched by the first query that finds one,
                                // in this order: email plus exact name; name alone when there is
                                // neither email nor phone; phone plus name when there is a phone
                                // but no email; phone plus email; and finally email alone. Query
                                // errors are swallowed, and any id greater than 0 counts as found.
                                if (_Client.sEmailAdd.Length > 0)
                                {
                                    sSql = "select iClientId from Clients where sEmailAdd='@sEmailAdd' and sFullname = '@sFullName'";
                                    sSql = sSql.Replace("@sEmailAdd", _Client.sEmailAdd.Replace("'", "''"));
                                    sSql = sSql.Replace("@sFullName", _Client.sFullName.Replace("'", "''"));
                                    try
                                    {
                                        iClientFoundId = _mdb.ExecuteIntScalar(sSql);
                                    }
                                    catch
                                    { }
                                    bFound = iClientFoundId > 0;
                                }
                                if (!bFound && _Client.sEmailAdd.Length == 0 && _Client.sTel1.Length == 0)
                                {
                                    // In the name-only queries, apostrophes are stripped both from
                                    // the stored name with replace() and from the imported name,
                                    // so "O'Neil" and "ONeil" match.
                                    sSql = "select iClientId from Clients where replace(sFullname, '''','') = '@sFullName'";
                                    sSql = sSql.Replace("@sFullName", _Client.sFullName.Replace("'", ""));
                                    try
                                    {
                                        iClientFoundId = _mdb.ExecuteIntScalar(sSql);
                                    }
                                    catch
                                    { }
                                    bFound = iClientFoundId > 0;
                                }
                                if (!bFound && _Client.sEmailAdd.Length == 0 && _Client.sTel1.Length > 0)
                                {
                                    sSql = "select iClientId from Clients where sTel1='@sTel1' and replace(sFullname, '''','') = '@sFullName'";
                                    sSql = sSql.Replace("@sTel1", _Client.sTel1.Replace("'", "''"));
                                    sSql = sSql.Replace("@sFullName", _Client.sFullName.Replace("'", ""));
                                    try
                                    {
                                        iClientFoundId = _mdb.ExecuteIntScalar(sSql);
                                    }
                                    catch
                                    { }
                                    bFound = iClientFoundId > 0;
                                    
                                }
                                if (!bFound && _Client.sEmailAdd.Length > 0 && _Client.sTel1.Length > 0)
                                {
                                    sSql = "select iClientId from Clients where sTel1='@sTel1' and sEmailAdd='@sEmailAdd'";
                                    sSql = sSql.Replace("@sTel1", _Client.sTel1.Replace("'", "''"));
                                    sSql = sSql.Replace("@sEmailAdd", _Client.sEmailAdd.Replace("'", "''"));
                                    try
                                    {
                                        iClientFoundId = _mdb.ExecuteIntScalar(sSql);
                                    }
                                    catch
                                    { }
                                    bFound = iClientFoundId > 0;
                                }
                                if (!bFound && _Client.sEmailAdd.Length > 0)
                                {
                                    sSql = "select iClientId from Clients where sEmailAdd='@sEmailAdd'";
                                    sSql = sSql.Replace("@sEmailAdd", _Client.sEmailAdd.Replace("'", "''"));
                                    try
                                    {
                                        iClientFoundId = _mdb.ExecuteIntScalar(sSql);
                                    }
                                    catch
                                    { }
                                    bFound = iClientFoundId > 0;
                                }
                                #endregion
                                // A matched client takes the existing id. That id is then used by
                                // the item-specific updates in the else branch below.
                                if (bFound)
                                {
                                    _Client.iClientId = iClientFoundId;
                                }
                                if (!bFound)
                                {
                                    // New clients are sent only in online mode. In other modes an
                                    // unmatched row is simply dropped.
                                    if (_Token.eAppMode == AppMode.OnLine)
                                    {
                                        // Dates earlier than 1900 are moved to year 2000 while
                                        // keeping the month and day. For example, 1850-03-04
                                        // becomes 2000-03-04.
                                        if (_Client.dtMarriage.Year < 1900)
                                        {
                                            _Client.dtMarriage = _Client.dtMarriage.AddYears(2000 - _Client.dtMarriage.Year);
                                        }

                                        if (_Client.dtBirth.Year < 1900)
                                        {
                                            _Client.dtBirth = _Client.dtBirth.AddYears(2000 - _Client.dtBirth.Year);
                                        }
                                        if (_Client.dtBirth2.Year < 1900)
                                        {
                                            _Client.dtBirth2 = _Client.dtBirth2.AddYears(2000 - _Client.dtBirth2.Year);
                                        }
                                        if (_Client.sTitle == null) _Client.sTitle = "";

                                        // The sCompany value read earlier is prefixed only for new
                                        // clients, giving "Company - Name".
                                        if (sCompanyClient != null && sCompanyClient.Length > 0)
                                        {
                                            _Client.sFullName = sCompanyClient + " - " + _Client.sFullName;
                                        }

                                        // Clients are buffered and sent 50 at a time, with a
                                        // one-second pause after each batch. A false result sets
                                        // bRc, which stops the row loop.
                                        if (_Token.iItemId != 1001)
                                        {
                                            aClients.Add(_Client);
                                            if (aClients.Count >= 50)
                                            {
                                                bRc = ws.InsUpdClientDetails(_Token.iParentItemId, aClients.ToArray());
                                                System.Threading.Thread.Sleep(1000);
                                                aClients.Clear();
                                            }
                                        }
                                        else
                                        {
                                            // Item 1001 sends each client on its own and retries
                                            // once after one second if the returned id is not
                                            // positive. A second failure leaves iId at 0 without
                                            // affecting bRc.
                                            int iId = ws.InsUpdClientDetails(_Token.iParentItemId, _Client);
                                            if (iId <= 0)
                                            {
                                                System.Threading.Thread.Sleep(1000);
                                                iId = ws.InsUpdClientDetails(_Token.iParentItemId, _Client);
                                                if (iId <= 0)
                                                {
                                                    iId = 0;
                                                }
                                            }

                                            bool bDistributor = false;
                                            // The agent branch runs only for item 9876 on one
                                            // fixed day, compared as a culture-dependent
                                            // short-date string. It adds an agent record for the
                                            // new client when none exists for the parent item.
                                            bDistributor = (_Token.iItemId == 9876 && DateTime.Now.ToShortDateString() == "03/12/2017");
                                            if (iId > 0 & bDistributor)
                                            {
                                                int iClientId_ = iId;
                                                if (iClientId_ > 0)
                                                {
                                                    sSql = String.Format("select iAgentId from Agents WHERE iItemId = {0} and iClientId = {1}", _Token.iParentItemId, iClientId_);
                                                    if (Convert.ToInt16(_mdb.ExecuteIntScalar(sSql)) == 0)
                                                    {
                                                        iId = ws.InsUpdAgents(_Token.iParentItemId, Convert.ToInt16(0), Convert.ToInt16(0), iClientId_, Convert.ToDecimal(0), Convert.ToInt16(0));
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Outside the agent branch, the id returned by the
                                                // web service is stored on the client. It can be 0
                                                // after a failed retry.
                                                _Client.iClientId = iId;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Matched clients are not resent. For a few item ids an update
                                    // statement is built, appended to sTmp, and handed to LogExec
                                    // with a path made by replacing every "xml" in the file path
                                    // with "dat".
                                    if (_Token.iItemId == 9876)
                                    {
                                        if (_Client.sID.Length > 0)
                                        {
                                            // For item 9876 the cleaned ID is written to
                                            // ItemClients, with quotes doubled because the value
                                            // is embedded in the SQL text.
                                            string sSql2 = String.Format("update ItemClients set sID = '{1}', dtUpdate=getdate() where iItemId = {0} and iItemClientId = " + _Client.iClientId.ToString(), _Token.iItemId, _Client.sID.Replace("'", "''"));
                                            sTmp = sTmp + sSql2 + " \n ";
                                            LogExec(sFilePath.Replace("xml", "dat"), sSql2);
                                        }
                                    }

                                    if (_Token.iItemId == 7884)
                                    {
                                        // For item 7884 the computed status is written only when
                                        // the existing client's status in Clients is still 0, so a
                                        // status that is already set is never overwritten.
                                        if (_Client.iStatus > 0)
                                        {
                                            int iExistStatus = _mdb.ExecuteIntScalar(String.Format("select iStatus from Clients where iItemId = {0} and iClientId = {1}", _Token.iParentItemId, _Client.iClientId));
                                            if (iExistStatus == 0)
                                            {
                                                string sSql2 = String.Format("update ItemClients set iStatus = {1}, dtUpdate=getdate() where iItemId = {0} and iItemClientId = " + _Client.iClientId.ToString(), _Token.iItemId, _Client.iStatus);
                                                sTmp = sTmp + sSql2 + " \n ";
                                                LogExec(sFilePath.Replace("xml", "dat"), sSql2);
                                            }
                                        }
                                        
                                    }
                                    if (_Token.iItemId == 6423)
                                    {
                                        // For item 6423 the case expression adds bit 4 to iFlag
                                        // only when it is not already set, so importing the same
                                        // client again leaves iFlag unchanged.
                                        string sSql2 = String.Format("update ItemClients set iFlag = case when isnull(iFlag, 0) & 4 > 0 then iFlag else iFlag + 4 end, dtUpdate=getdate()  where iItemId = {0} and iItemClientId = " + _Client.iClientId.ToString(), _Token.iItemId);
                                        sTmp = sTmp + sSql2 + " \n ";
                                        LogExec(sFilePath.Replace("xml", "dat"), sSql2);
                                    }
                                }
                            }

                        }
                    }
                    // After the loop, any clients still buffered are sent, but only if no earlier
                    // batch failed.
                    if (bRc && aClients.Count > 0)
                    {
                        bRc = ws.InsUpdClientDetails(_Token.iParentItemId, aClients.ToArray());
                        aClients.Clear();
                    }
                }

                // In online mode, Clients changes from the last 50 minutes are replicated, even
                // when bRc is false.
                if (_Token.eAppMode == AppMode.OnLine)
                {
                    CDoRepl.ReplOneTbl_OnDiferentThread(_Token, "Clients", dt.Now().AddMinutes(-50));
                }
            }
            catch (Exception exc)
            {
                // Any exception not handled by a field-level catch ends the import with false.
                // Clients already sent in earlier batches remain sent.
                bRc = false;
            }
            return bRc;
        }
    }
}
