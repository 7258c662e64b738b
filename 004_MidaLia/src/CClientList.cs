/*
 * Builds the client list shown in an embedded WebBrowser by turning database rows into a
 * NewDataSet XML string and running the ClientList.xsl stylesheet over it. Every Load overload
 * funnels into the nine-argument Load, which picks a query by search type, converts the rows to
 * XML, pads short lists with blank rows, inserts header elements by string replacement and writes
 * the resulting HTML into the page element with id Content. xmlLoadClientsList follows the same
 * rendering path for a DataSet the caller has already filled, taking its display flags from two
 * bitmasks instead of a search type. Both render methods reuse the XslCompiledTransform kept on
 * the settings object and return the XML they transformed, not the HTML. MarkClient then works on
 * the rendered page, moving a marker image between rows by element id, so it changes nothing until
 * a list containing those ids has been rendered.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;
using System.Xml.XPath;

namespace MidaLia
{
    /// <summary>
    /// The CRM client list searches (CClientList.Load).
    /// </summary>
    public enum eSearchType_t { ByLikeExpr = 0, AdvancedSearch = 1, BirthDay = 2, Marriage = 3, GuestsBetweenDates = 4, NewClients = 5, BlackList = 6 }

    /// <summary>
    /// Renders client lists into a WebBrowser page and marks the selected row; holds no list state
    /// of its own between calls, since every render rebuilds the XML and HTML from scratch.
    /// </summary>
    class CClientList
    {

        /// <summary>
        /// Host control: its Height sizes the list and its document's Content element receives the
        /// rendered HTML, so a document must already be loaded before any render call.
        /// </summary>
        private WebBrowser _WebBrowser;
        /// <summary>
        /// Database access taken from the settings at construction; all queries, parameters and
        /// messages go through it.
        /// </summary>
        private CMdb _mdb;
        private CSettings _Settings;
        /// <summary>
        /// Token taken from the settings at construction; the methods also read the token through
        /// _Settings.Token, so both are expected to be the same object.
        /// </summary>
        private CInfoToken _Token;

        /// <summary>
        /// Both _mdb and _Token are read from a_Settings once here, so if the settings object later
        /// gets a new mdb or Token, this instance keeps the ones it captured.
        /// </summary>
        public CClientList(WebBrowser a_WebBrowser, CSettings a_Settings)
        {
            _WebBrowser = a_WebBrowser;
            _Settings = a_Settings;
            _mdb = _Settings.mdb;
            _Token = _Settings.Token;
        }

        /// <summary>
        /// Free-text search; in the ByLikeExpr branch only sLikeExpr reaches the query, so the
        /// fixed filter arguments passed here are not read on that path.
        /// </summary>
        public string Load(string sLikeExpr)
        {
            //enable search without new/old pressing.
            return Load(eSearchType_t.ByLikeExpr, sLikeExpr, 0, 0, true, true, true, false);
        }

        /// <summary>
        /// Same as the full Load with iGeneralValue fixed at 0.
        /// </summary>
        public string Load(eSearchType_t eSearchType, string sLikeExpr
            , short iLang, int iClientStatus, bool bIntersectionTrue_UnionFalse
            , bool bWithContacts, bool bWithout_RemNewsGroup, bool bWithNoClientStatus)
        {
            return Load(eSearchType, sLikeExpr, iLang, iClientStatus, bIntersectionTrue_UnionFalse,
                        bWithContacts, bWithout_RemNewsGroup, bWithNoClientStatus, 0);
        }

        /// <summary>
        /// For BirthDay and Marriage searches, where iGeneralValue is the month offset added to
        /// today's date; the text and filter arguments are left empty or false.
        /// </summary>
        public string Load(eSearchType_t eSearchType, int iGeneralValue, short iLang)
        {
            return Load(eSearchType, "", iLang, 0, false, false, false, false, iGeneralValue);
        }

        /// <summary>
        /// Packs the range into sLikeExpr as "yyyy-MM-dd~yyyy-MM-dd", the form the
        /// GuestsBetweenDates, NewClients and BlackList branch splits on '~' and parses back with
        /// Convert.ToDateTime.
        /// </summary>
        public string Load(eSearchType_t eSearchType, DateTime dtStart, DateTime dtEnd, short iLang)
        {
            return Load(eSearchType, dtStart.ToString("yyyy-MM-dd") + "~" + 
                dtEnd.ToString("yyyy-MM-dd"), iLang, 0, false, false, false, false, 0);
        }

        /// <summary>
        /// Builds the list XML for the chosen search type, renders it through the stylesheet into
        /// the Content element and returns the XML. Those three date-range types need sLikeExpr in
        /// the two-date form, otherwise the split or the date parse throws. Returns "" when
        /// updating the last-order dates fails, without rendering anything.
        /// </summary>
        public string Load(eSearchType_t eSearchType, string sLikeExpr
            , short iLang, int iClientStatus, bool bIntersectionTrue_UnionFalse
            , bool bWithContacts, bool bWithout_RemNewsGroup, bool bWithNoClientStatus
            , int iGeneralValue)
        {
            string sXml = "";
            string sXslPath;
            string sHtmlResult = "";
            // Receives the transform output; it is read only after a successful Transform call.
            StringWriter stringWriter = new StringWriter(new StringBuilder());
            XmlDataDocument doc;
            string sResult = "";
            string sFlag = "";
            string[] dbCommands;
            int iRows = 0;

            // Resolves the stylesheet path for the token's language; the stylesheet is loaded from
            // this path on every call further down.
            sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "ClientList.xsl");
            doc = new XmlDataDocument();
            // Foreign items get 17 blank rows and no query; iRows stays 0, so no iListCount header
            // is added later.
            if (_Settings.Token.Item.bForeignItem)
            {
                try
                {
                    sResult = "<NewDataSet>";
                    for (int i = 0; i < 17; i++)
                    {
                        sResult += "<Table><iClientId></iClientId><sFullName></sFullName><sTel1></sTel1></Table>";
                    }
                    sResult += "</NewDataSet>";
                }
                catch
                {
                }
            }
            else
            {
                // Simple search: the like expression and the parent item id are handed to
                // dsClientList, which supplies the query.
                if (eSearchType == eSearchType_t.ByLikeExpr)
                {
                    DataSet ds = _mdb.dsClientList(_Settings.Token.iParentItemId, sLikeExpr);
                    sResult = ds.GetXml();
                    // Counted before padding, so the iListCount header reports only real rows.
                    iRows = ds.Tables[0].Rows.Count;
                    try
                    {
                        // The closing root tag is removed so padding rows can be appended, and
                        // then it is written back once at the end.
                        sResult = sResult.Replace("</NewDataSet>", "");
                        // With no rows the text restarts as a bare opening tag, so the padding
                        // rows and the closing tag below always have an open root to go into.
                        if (ds.Tables[0].Rows.Count == 0)
                        {
                            sResult = "<NewDataSet>";
                        }
                        // Lists under 14 rows are padded up to 17 entries: 5 rows get 12 blank
                        // Table elements, 13 rows get 4, and 14 or more get none.
                        if (ds.Tables[0].Rows.Count < 14)
                        {
                            for (int i = ds.Tables[0].Rows.Count; i < 17; i++)
                            {
                                sResult += "<Table><iItemId></iItemId><iClientId></iClientId><sFullName></sFullName><sTel1></sTel1></Table>";
                            }
                        }
                        sResult += "</NewDataSet>";
                    }
                    catch
                    {
                    }
                    // Turns doubly escaped ampersands from the stored data back into a single
                    // escape, so the browser shows "&" and not "&amp;".
                    sResult = sResult.Replace("&amp;amp;", "&amp;");
                }
                else
                {
                    // BirthDay and Marriage use stored queries rather than SQL built here, with a
                    // single date parameter.
                    if (eSearchType == eSearchType_t.BirthDay || eSearchType == eSearchType_t.Marriage)
                    {
                        sFlag = _mdb.SQLQuery("ClientList");
                        // The stored ClientList text holds several queries separated by '~'; index
                        // 1 is used for BirthDay and index 2 for Marriage, so the text must
                        // contain at least three parts.
                        dbCommands = sFlag.Split(Convert.ToChar("~"));
                        if (eSearchType == eSearchType_t.BirthDay)
                        {
                            sFlag = dbCommands[1];
                        }
                        else
                        {
                            sFlag = dbCommands[2];
                        }
                        // iGeneralValue shifts the reference date by whole months: 0 means today
                        // and 1 the same day next month, written as yyyy-MM-dd into @dtDate.
                        DateTime dt = DateTime.Now.AddMonths(iGeneralValue);
                        // Parameters are filled by plain text replacement, so the placeholder
                        // names must match the stored query exactly.
                        sFlag = sFlag.Replace("@iParentItemId", _Settings.Token.iParentItemId.ToString());
                        sFlag = sFlag.Replace("@dtDate", dt.ToString("yyyy-MM-dd"));
                        DataSet ds = _mdb.ds(sFlag);
                        XmlDocument xmlDoc = new XmlDocument();
                        doc.CreateXmlDeclaration("1.0", "utf-8", null);
                        XmlElement resultTable = xmlDoc.CreateElement("NewDataSet");
                        xmlDoc.AppendChild(resultTable);
                        // Each result row becomes a Table element with one child per column, named
                        // after the column, and every value stored as text.
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            XmlElement xmlEleTable = xmlDoc.CreateElement("Table");
                            resultTable.AppendChild(xmlEleTable);
                            for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                            {
                                string value = ds.Tables[0].Rows[i][j].ToString();
                                string sType = ds.Tables[0].Columns[j].DataType.ToString();
                                // Date columns are reformatted as current-culture short dates,
                                // which drops the time part.
                                if (ds.Tables[0].Columns[j].DataType.ToString() == "System.DateTime")
                                {
                                    try
                                    {
                                        // A DBNull value converts to an empty string and is left
                                        // empty; text that fails to parse as a date stays as it
                                        // was, because the catch keeps the original value.
                                        if (value.Length > 0)
                                        {
                                            DateTime newDate = Convert.ToDateTime(value);
                                            value = newDate.ToShortDateString();
                                        }
                                    }
                                    catch { }
                                    XmlElement xmlEle = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
                                    XmlText xmlTXT = xmlDoc.CreateTextNode(value);
                                    xmlEle.AppendChild(xmlTXT);
                                    xmlEleTable.AppendChild(xmlEle);
                                }
                                else
                                {
                                    XmlElement xmlEle = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
                                    XmlText xmlTXT = xmlDoc.CreateTextNode(value);
                                    xmlEle.AppendChild(xmlTXT);
                                    xmlEleTable.AppendChild(xmlEle);
                                }
                            }
                        }
                        // Serialized without an XML declaration; an empty result serializes as the
                        // self-closing <NewDataSet />, which the close-tag removal below does not
                        // touch.
                        sResult = xmlDoc.OuterXml;
                        iRows = ds.Tables[0].Rows.Count;
                        try
                        {
                            sResult = sResult.Replace("</NewDataSet>", "");
                            // This reset is what turns the self-closing empty root into an opening
                            // tag that the padding rows can follow.
                            if (ds.Tables[0].Rows.Count == 0)
                            {
                                sResult = "<NewDataSet>";
                            }
                            if (ds.Tables[0].Rows.Count < 14)
                            {
                                for (int i = ds.Tables[0].Rows.Count; i < 17; i++)
                                {
                                    sResult += "<Table><iItemId></iItemId><iClientId></iClientId><sFullName></sFullName><sTel1></sTel1></Table>";
                                }
                            }
                            sResult += "</NewDataSet>";
                        }
                        catch { }
                    }
                    else
                    {
                        // Date-range searches: all three take their start and end dates from
                        // sLikeExpr and their queries from the same '~'-separated text as above.
                        if (eSearchType == eSearchType_t.GuestsBetweenDates || eSearchType == eSearchType_t.NewClients || eSearchType == eSearchType_t.BlackList)
                        {
                            sFlag = _mdb.SQLQuery("ClientList");
                            dbCommands = sFlag.Split(Convert.ToChar("~"));
                            string[] arrayDatesParams = sLikeExpr.Split(Convert.ToChar("~"));
                            // Convert.ToDateTime parses with the current culture; the yyyy-MM-dd
                            // text written by the date overload is read back here.
                            DateTime dtStart = Convert.ToDateTime(arrayDatesParams[0]);
                            DateTime dtEnd = Convert.ToDateTime(arrayDatesParams[1]);
                            //=====================================================================
                            //  calculate last order of a client on a specific period
                            //=====================================================================

                            if (eSearchType == eSearchType_t.GuestsBetweenDates)
                            {
                                // Before listing guests, the stored last-order date is
                                // recalculated for clients whose orders are newer than this saved
                                // date.
                                DateTime dtLastUpd_CalcDtLastOrder = _mdb.GetdtParam("dtLastUpd_CalcDtLastOrder");
                                DateTime dtNow = DateTime.Now;
                                // Query index 10 returns iClientId and dtMaxEnd pairs for the
                                // range; the text must therefore hold at least eleven
                                // '~'-separated parts.
                                sFlag = dbCommands[10];
                                sFlag = sFlag.Replace("@iItemId", _Settings.Token.iItemId.ToString());
                                sFlag = sFlag.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                                // The end date is moved back one day here and in the guest query
                                // below, so the day passed as dtEnd itself falls outside the
                                // range.
                                sFlag = sFlag.Replace("@dtEnd", dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
                                sFlag = sFlag.Replace("@dtDate", dtLastUpd_CalcDtLastOrder.ToString("yyyy-MM-dd"));
                                DataSet dsQ = _mdb.ds(sFlag);
                                bool bExec = true;
                                // Stops at the first update that reports failure; rows before it
                                // remain updated, and rows after it are not attempted.
                                for (int iRow = 0; bExec && iRow < dsQ.Tables[0].Rows.Count; iRow++)
                                {
                                    DataRow drQ = dsQ.Tables[0].Rows[iRow];
                                    DateTime dtCalWithDTEND = Convert.ToDateTime(drQ["dtMaxEnd"]);
                                    sFlag = "update Clients set CalcDtLastOrder = '{2}'" +
                                            " where iItemId = {0} and iClientId = {1}";
                                    // Placeholders {0}, {1} and {2} take the parent item id, the
                                    // client id and dtMaxEnd formatted as yyyy-MM-dd.
                                    sFlag = string.Format(sFlag, _Settings.Token.iParentItemId,
                                        drQ["iClientId"].ToString(), Convert.ToDateTime(drQ["dtMaxEnd"]).ToString("yyyy-MM-dd"));
                                    bExec = _mdb.ExecuteSQL(sFlag);
                                }
                                // On failure the user is shown message 45 and the method returns
                                // "" before rendering, so the page keeps its previous list and the
                                // saved date does not move forward.
                                if (!bExec)
                                {
                                    CMsg.Show(_Settings.Token, _mdb.Msg(45, _Settings.Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                    return "";
                                }
                                // The saved date goes to five days before now, so the next run
                                // also rechecks orders from those last five days.
                                _mdb.SetParam("dtLastUpd_CalcDtLastOrder", dtNow.AddDays(-5));
                            }
                            //=====================================================================

                            if (eSearchType == eSearchType_t.GuestsBetweenDates)
                            {
                                // Index 3 serves GuestsBetweenDates, 4 NewClients and 5 BlackList.
                                sFlag = dbCommands[3];
                            }
                            else
                            {
                                if (eSearchType == eSearchType_t.NewClients)
                                {
                                    sFlag = dbCommands[4];
                                }
                                else
                                {
                                    sFlag = dbCommands[5];
                                }
                            }
                            sFlag = sFlag.Replace("@iItemId", _Settings.Token.iItemId.ToString());
                            sFlag = sFlag.Replace("@iParentItemId", _Settings.Token.iParentItemId.ToString());
                            sFlag = sFlag.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                            // Only GuestsBetweenDates moves the end back a day; NewClients and
                            // BlackList use dtEnd as given.
                            if (eSearchType == eSearchType_t.GuestsBetweenDates)
                            {
                                sFlag = sFlag.Replace("@dtEnd", dtEnd.AddDays(-1).ToString("yyyy-MM-dd"));
                            }
                            else
                            {
                                sFlag = sFlag.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd"));
                            }
                            // From here the rows are converted, formatted and padded the same way
                            // as in the BirthDay and Marriage branch.
                            DataSet ds = _mdb.ds(sFlag);
                            XmlDocument xmlDoc = new XmlDocument();
                            doc.CreateXmlDeclaration("1.0", "utf-8", null);
                            XmlElement resultTable = xmlDoc.CreateElement("NewDataSet");
                            xmlDoc.AppendChild(resultTable);
                            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                            {
                                XmlElement xmlEleTable = xmlDoc.CreateElement("Table");
                                resultTable.AppendChild(xmlEleTable);
                                for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                                {
                                    string value = ds.Tables[0].Rows[i][j].ToString();
                                    string sType = ds.Tables[0].Columns[j].DataType.ToString();
                                    if (ds.Tables[0].Columns[j].DataType.ToString() == "System.DateTime")
                                    {
                                        try
                                        {
                                            if (value.Length > 0)
                                            {
                                                DateTime newDate = Convert.ToDateTime(value);
                                                value = newDate.ToShortDateString();
                                            }
                                        }
                                        catch { }
                                        XmlElement xmlEle = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
                                        XmlText xmlTXT = xmlDoc.CreateTextNode(value);
                                        xmlEle.AppendChild(xmlTXT);
                                        xmlEleTable.AppendChild(xmlEle);
                                    }
                                    else
                                    {
                                        XmlElement xmlEle = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
                                        XmlText xmlTXT = xmlDoc.CreateTextNode(value);
                                        xmlEle.AppendChild(xmlTXT);
                                        xmlEleTable.AppendChild(xmlEle);
                                    }
                                }
                            }
                            sResult = xmlDoc.OuterXml;
                            iRows = ds.Tables[0].Rows.Count;
                            try
                            {
                                sResult = sResult.Replace("</NewDataSet>", "");
                                if (ds.Tables[0].Rows.Count == 0)
                                {
                                    sResult = "<NewDataSet>";
                                }
                                if (ds.Tables[0].Rows.Count < 14)
                                {
                                    for (int i = ds.Tables[0].Rows.Count; i < 17; i++)
                                    {
                                        sResult += "<Table><iItemId></iItemId><iClientId></iClientId><sFullName></sFullName><sTel1></sTel1></Table>";
                                    }
                                }
                                sResult += "</NewDataSet>";
                            }
                            catch { }
                        }
                        else
                        {
                            // AdvancedSearch, and any other type not handled above, builds its SQL
                            // here from the filter arguments. A stored telephone of '0' is
                            // returned as empty, and a null bNoNewsLetter as 0.
                            sFlag = "SELECT C.iItemId, C.iClientId, C.sFullName, " +
                                    "case when C.sTel1 = '0' then '' else C.sTel1 end as sTel1" +
                                    " ,C.sAddress, C.sAddress2, C.sZipCode, case when C.bNoNewsLetter is null then 0 else C.bNoNewsLetter end as bNoNewsLetter" +
                                    " from Clients as C inner join Items as I on C.iItemId = I.iItemId";
                            // Without contacts, a left join to active tblJoins rows of type 1
                            // keeps only clients that appear in no such row as iRightId.
                            if (!bWithContacts)
                            {
                                sFlag += " left join tblJoins as J ON J.iItemId = C.iItemId and J.iRightId = C.iClientId and J.iJoinType = @iJoinType and J.bActive = 1";
                                sFlag = sFlag.Replace("@iJoinType", 1.ToString());
                                sFlag += " WHERE I.iItemId = " + _Settings.Token.iParentItemId.ToString() + " and J.ileftId is null";
                            }
                            else
                            {
                                sFlag += " WHERE I.iItemId = " + _Settings.Token.iParentItemId.ToString();
                            }
                            // -1 means any language; 0 or above restricts to that language, so the
                            // one-argument Load, which passes 0, would filter on language 0 if it
                            // reached this branch.
                            if (iLang > -1)
                            {
                                sFlag += " AND C.iLang = " + iLang.ToString();
                            }
                            // iClientStatus is a bitmask of the statuses asked for; 0 means no
                            // status condition, apart from the bWithNoClientStatus case below.
                            if (iClientStatus > 0)
                            {
                                string sStatusCondit = "";
                                // Walks the powers of two up to iClientStatus and adds one test
                                // for each set bit: 5 gives ((C.iStatus & 1)>0) and ((C.iStatus &
                                // 4)>0), joined by AND when bIntersectionTrue_UnionFalse is true
                                // and by OR when it is false.
                                for (int i = 1; i <= iClientStatus; i *= 2)
                                {
                                    if ((i & iClientStatus) > 0)
                                        sStatusCondit +=
                                            (sStatusCondit.Length > 0 ? (bIntersectionTrue_UnionFalse) ? " AND " : " OR " : " ") +
                                            "((C.iStatus & " + i.ToString() + ")>0)";
                                }
                                // With bWithNoClientStatus the result is AND ((C.iStatus = 0) OR
                                // (C.iStatus > 0 AND (tests))), so clients with no status also
                                // match; without it, clients must have a status and pass the
                                // tests.
                                if (sStatusCondit.Length > 0)
                                {
                                    //enable search without new/old pressing.
                                    if (bWithNoClientStatus)
                                        sFlag += " AND ((C.iStatus = 0) OR (C.iStatus > 0";
                                    else
                                        //enable search without new button.
                                        sFlag += " AND C.iStatus > 0";
                                    sFlag += " AND (";
                                    sFlag += sStatusCondit;
                                    sFlag += ")";
                                    if (bWithNoClientStatus)
                                        sFlag += "))";
                                }
                            }
                            else
                            {
                                // With no status bits asked for, bWithNoClientStatus narrows the
                                // list to clients whose status is 0.
                                if (bWithNoClientStatus)
                                {
                                    sFlag += " AND C.iStatus = 0";
                                }

                            }
                            // Excludes clients flagged as not wanting the newsletter, testing the
                            // stored column rather than the null-to-0 value in the select list.
                            if (bWithout_RemNewsGroup)
                            {
                                sFlag += " AND bNoNewsLetter = 0";
                            }
                            sFlag += " ORDER BY C.sFullName";
                            DataSet ds = _mdb.ds(sFlag);
                            // Here the DataSet's own XML is used directly, without the date
                            // reformatting done in the stored-query branches.
                            sResult = ds.GetXml();
                            iRows = ds.Tables[0].Rows.Count;
                            try
                            {
                                sResult = sResult.Replace("</NewDataSet>", "");
                                if (ds.Tables[0].Rows.Count == 0)
                                {
                                    sResult = "<NewDataSet>";
                                }
                                if (ds.Tables[0].Rows.Count < 14)
                                {
                                    for (int i = ds.Tables[0].Rows.Count; i < 17; i++)
                                    {
                                        sResult += "<Table><iClientId></iClientId><sFullName></sFullName><sTel1></sTel1></Table>";
                                    }
                                }
                                sResult += "</NewDataSet>";
                            }
                            catch { }
                        }
                    }
                }
            }
            // Height available to the list: a 700-pixel browser gives 700 - 140 - 50 = 510.
            int iHeight = _WebBrowser.Height - 140 - 50;
            // Each replacement inserts right after the opening root tag, so the headers end up in
            // reverse order of these lines, with bAdvancedSearch first and iHeight last.
            sResult = sResult.Replace("<NewDataSet>", "<NewDataSet>" + "<iHeight>" + iHeight.ToString() + "</iHeight>");
            sResult = sResult.Replace("<NewDataSet>", "<NewDataSet>" + "<iLang>" + _Settings.iLang.ToString() + "</iLang>");
            // Every Table element gets the language, the padding rows included.
            sResult = sResult.Replace("<Table>", "<Table>" + "<iLang>" + _Settings.iLang.ToString() + "</iLang>");
            // No iListCount is written when there are no real rows, including the foreign-item
            // case.
            if (iRows > 0)
            {
                sResult = sResult.Replace("<NewDataSet>", "<NewDataSet>" + "<iListCount>" + iRows.ToString() + "</iListCount>");
            }
            // Flags read by the stylesheet: bAdvancedSearch for every type, bShowBirthDay or
            // bShowMarriage for those searches, and bFilterClients 0, 1 or 2 for guests, new
            // clients and the black list.
            sResult = sResult.Replace("<NewDataSet>", "<NewDataSet>" + "<bAdvancedSearch>" + ((eSearchType == eSearchType_t.AdvancedSearch) ? "1" : "0") + "</bAdvancedSearch>");
            if (eSearchType == eSearchType_t.BirthDay)
            {
                sResult = sResult.Replace("<NewDataSet>", "<NewDataSet>" + "<bShowBirthDay>" + "1" + "</bShowBirthDay>");
            }
            else
            {
                if (eSearchType == eSearchType_t.Marriage)
                {
                    sResult = sResult.Replace("<NewDataSet>", "<NewDataSet>" + "<bShowMarriage>" + "1" + "</bShowMarriage>");
                }
                else
                {
                    if (eSearchType == eSearchType_t.GuestsBetweenDates)
                    {
                        sResult = sResult.Replace("<NewDataSet>", "<NewDataSet>" + "<bFilterClients>" + "0" + "</bFilterClients>");
                    }
                    else
                    {
                        if (eSearchType == eSearchType_t.NewClients)
                        {
                            sResult = sResult.Replace("<NewDataSet>", "<NewDataSet>" + "<bFilterClients>" + "1" + "</bFilterClients>");
                        }
                        else
                        {
                            if (eSearchType == eSearchType_t.BlackList)
                            {
                                sResult = sResult.Replace("<NewDataSet>", "<NewDataSet>" + "<bFilterClients>" + "2" + "</bFilterClients>");
                            }
                        }
                    }
                }
            }
            sXml = sResult;
            // Parsing happens outside the try block, so malformed XML throws to the caller before
            // any HTML is produced.
            doc.LoadXml(sResult);
            // One compiled transform lives on the settings object and is shared by every render;
            // it is created the first time it is needed.
            if (_Settings.transform == null)
            {
                _Settings.transform = new XslCompiledTransform();
            }
            XslCompiledTransform transform = _Settings.transform;
            try
            {
                // The stylesheet is reloaded into the shared transform on every call before it is
                // applied.
                transform.Load(sXslPath);

                transform.Transform((IXPathNavigable)doc, null,
                    (TextWriter)stringWriter);
                sHtmlResult = stringWriter.ToString();
                // Rewrites the stylesheet's click handler so a click calls the host's scripting
                // object through window.external, passing the clicked element's id.
                sHtmlResult = sHtmlResult.Replace("ClientList_Click(this)",
                    "window.external.ClientList_Click(this.id)");
                // Every occurrence of the text Images in the output is replaced by the configured
                // image directory.
                sHtmlResult = sHtmlResult.Replace("Images",
                    _Settings.Token.sImagesDir);
            }
            catch (Exception ex)
            {
                CLogger.LogErr("CClientList transform.Load(xslPath): " + sResult, ex);
            }
            // The page must contain an element with id Content; if it does not, nothing is shown,
            // but the XML is still returned.
            HtmlElement element = _WebBrowser.Document.GetElementById("Content");
            if (element != null)
                element.InnerHtml = sHtmlResult;
            // Returns the XML with its headers inserted, which is the input the stylesheet
            // received.
            return sXml;
        }

        /// <summary>
        /// Renders a DataSet the caller has already filled. iFlag chooses the contact columns to
        /// show, and iFilterBy carries the search-type flags as bits; bAdvancedSearch is always 1
        /// here. Like Load, it returns the XML it transformed.
        /// </summary>
        public string xmlLoadClientsList(DataSet ds, long iFilterBy, int iFlag)
        {
            string sXml = "";
            string sXslPath;
            string sHtmlResult = "";
            StringWriter stringWriter = new StringWriter(new StringBuilder());
            XmlDataDocument doc;
            string sResult = "";
            int iRows = 0;

            sXslPath = XslFactory.XmlXslPath(_Token, _mdb, _Token.eLang, "ClientList.xsl");
            doc = new XmlDataDocument();
            // Foreign items get the same 17 blank rows as in Load, and the DataSet is not read.
            if (_Settings.Token.Item.bForeignItem)
            {
                try
                {
                    sResult = "<NewDataSet>";
                    for (int i = 0; i < 17; i++)
                    {
                        sResult += "<Table><iClientId></iClientId><sFullName></sFullName><sTel1></sTel1></Table>";
                    }
                    sResult += "</NewDataSet>";
                }
                catch
                {
                }
            }
            else
            {
                
                {
                    sResult = ds.GetXml();
                    // ds must hold at least one table; Tables[0] is read without a check.
                    iRows = ds.Tables[0].Rows.Count;
                    try
                    {
                        sResult = sResult.Replace("</NewDataSet>", "");
                        if (ds.Tables[0].Rows.Count == 0)
                        {
                            sResult = "<NewDataSet>";
                        }
                        if (ds.Tables[0].Rows.Count < 14)
                        {
                            for (int i = ds.Tables[0].Rows.Count; i < 17; i++)
                            {
                                sResult += "<Table><iItemId></iItemId><iClientId></iClientId><sFullName></sFullName><sTel1></sTel1></Table>";
                            }
                        }
                        sResult += "</NewDataSet>";
                    }
                    catch
                    {
                    }
                    sResult = sResult.Replace("&amp;amp;", "&amp;");


                    // The XML is built node by node so that date columns can be reformatted and
                    // the flag elements added under the same root.
                    XmlDocument xmlDoc = new XmlDocument();
                    doc.CreateXmlDeclaration("1.0", "utf-8", null);
                    XmlElement resultTable = xmlDoc.CreateElement("NewDataSet");
                    xmlDoc.AppendChild(resultTable);
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        XmlElement xmlEleTable = xmlDoc.CreateElement("Table");
                        resultTable.AppendChild(xmlEleTable);
                        for (int j = 0; j < ds.Tables[0].Columns.Count; j++)
                        {
                            string value = ds.Tables[0].Rows[i][j].ToString();
                            string sType = ds.Tables[0].Columns[j].DataType.ToString();
                            if (ds.Tables[0].Columns[j].DataType.ToString() == "System.DateTime")
                            {
                                try
                                {
                                    if (value.Length > 0)
                                    {
                                        DateTime newDate = Convert.ToDateTime(value);
                                        value = newDate.ToShortDateString();
                                    }
                                }
                                catch { }
                                XmlElement xmlEle = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
                                XmlText xmlTXT = xmlDoc.CreateTextNode(value);
                                xmlEle.AppendChild(xmlTXT);
                                xmlEleTable.AppendChild(xmlEle);
                            }
                            else
                            {
                                XmlElement xmlEle = xmlDoc.CreateElement(ds.Tables[0].Columns[j].ColumnName);
                                XmlText xmlTXT = xmlDoc.CreateTextNode(value);
                                xmlEle.AppendChild(xmlTXT);
                                xmlEleTable.AppendChild(xmlEle);
                            }
                        }
                    }
                    // The flag elements are appended after the Table rows, as children of the
                    // root.
                    XmlElement xmlEleAd = xmlDoc.CreateElement("bAdvancedSearch");
                    XmlText xmlTXTAd = xmlDoc.CreateTextNode("1");
                    xmlEleAd.AppendChild(xmlTXTAd);
                    resultTable.AppendChild(xmlEleAd);
                    // iFlag bits: 1 shows the telephone, 2 the address and 4 the email, so iFlag 5
                    // shows the telephone and email and hides the address.
                    bool bShowTel = (iFlag & 1) > 0;
                    bool bShowAddress = (iFlag & 2) > 0;
                    bool bShowEmail = (iFlag & 4) > 0;
                    xmlEleAd = xmlDoc.CreateElement("bShowTel");
                    xmlTXTAd = xmlDoc.CreateTextNode(bShowTel ? "1" : "0");
                    xmlEleAd.AppendChild(xmlTXTAd);
                    resultTable.AppendChild(xmlEleAd);
                    xmlEleAd = xmlDoc.CreateElement("bShowAddress");
                    xmlTXTAd = xmlDoc.CreateTextNode(bShowAddress ? "1" : "0");
                    xmlEleAd.AppendChild(xmlTXTAd);
                    resultTable.AppendChild(xmlEleAd);
                    xmlEleAd = xmlDoc.CreateElement("bShowEmail");
                    xmlTXTAd = xmlDoc.CreateTextNode(bShowEmail ? "1" : "0");
                    xmlEleAd.AppendChild(xmlTXTAd);
                    resultTable.AppendChild(xmlEleAd);
                    // iFilterBy is written in binary and left-padded to a multiple of 16 digits,
                    // so at least seven digits exist for the Substring calls below: 0 becomes
                    // sixteen zeros, and 40 (101000) becomes ten zeros followed by 101000.
                    string sBinary = Convert.ToString(iFilterBy, 2);
                    int iNumOfShift;
                    iNumOfShift = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(sBinary.Length) / 16) * 16);
                    string sFilterBy = sBinary.PadLeft(iNumOfShift, '0');
                    string sBit = sFilterBy.Substring(sFilterBy.Length - 1, 1);
                    sBit = sFilterBy.Substring(sFilterBy.Length - 2, 1);
                    sBit = sFilterBy.Substring(sFilterBy.Length - 3, 1);
                    // The third digit from the right, value 4, turns on the birthday column.
                    if (sBit == "1")
                    {
                        xmlEleAd = xmlDoc.CreateElement("bShowBirthDay");
                        xmlTXTAd = xmlDoc.CreateTextNode(sBit);
                        xmlEleAd.AppendChild(xmlTXTAd);
                        resultTable.AppendChild(xmlEleAd);
                    }
                    // The fourth digit from the right, value 8, turns on the marriage column.
                    sBit = sFilterBy.Substring(sFilterBy.Length - 4, 1);
                    if (sBit == "1")
                    {
                        xmlEleAd = xmlDoc.CreateElement("bShowMarriage");
                        xmlTXTAd = xmlDoc.CreateTextNode(sBit);
                        xmlEleAd.AppendChild(xmlTXTAd);
                        resultTable.AppendChild(xmlEleAd);
                    }
                    // Values 16, 32 and 64 each add a bFilterClients element with 0, 1 and 2; each
                    // set bit adds its own element, so 40 adds the value 1 alone, while 48 adds
                    // both 0 and 1.
                    sBit = sFilterBy.Substring(sFilterBy.Length - 5, 1);
                    if (sBit == "1")
                    {
                        xmlEleAd = xmlDoc.CreateElement("bFilterClients");
                        xmlTXTAd = xmlDoc.CreateTextNode("0");
                        xmlEleAd.AppendChild(xmlTXTAd);
                        resultTable.AppendChild(xmlEleAd);
                    }
                    sBit = sFilterBy.Substring(sFilterBy.Length - 6, 1);
                    if (sBit == "1")
                    {
                        xmlEleAd = xmlDoc.CreateElement("bFilterClients");
                        xmlTXTAd = xmlDoc.CreateTextNode(sBit);
                        xmlEleAd.AppendChild(xmlTXTAd);
                        resultTable.AppendChild(xmlEleAd);
                    }
                    sBit = sFilterBy.Substring(sFilterBy.Length - 7, 1);
                    if (sBit == "1")
                    {
                        xmlEleAd = xmlDoc.CreateElement("bFilterClients");
                        xmlTXTAd = xmlDoc.CreateTextNode("2");
                        xmlEleAd.AppendChild(xmlTXTAd);
                        resultTable.AppendChild(xmlEleAd);
                    }

                    // The count goes into the XML as an element here, and Load's string
                    // replacement below adds it again when there are rows.
                    iRows = ds.Tables[0].Rows.Count;
                    xmlEleAd = xmlDoc.CreateElement("iListCount");
                    xmlTXTAd = xmlDoc.CreateTextNode(iRows.ToString());
                    xmlEleAd.AppendChild(xmlTXTAd);
                    resultTable.AppendChild(xmlEleAd);

                    // The serialized XML is padded the same way as in Load: under 14 rows it is
                    // topped up to 17, and with no rows it restarts as a bare opening tag.
                    sResult = xmlDoc.OuterXml;
                    try
                    {
                        sResult = sResult.Replace("</NewDataSet>", "");
                        if (ds.Tables[0].Rows.Count == 0)
                        {
                            sResult = "<NewDataSet>";
                        }
                        if (ds.Tables[0].Rows.Count < 14)
                        {
                            for (int i = ds.Tables[0].Rows.Count; i < 17; i++)
                            {
                                sResult += "<Table><iItemId></iItemId><iClientId></iClientId><sFullName></sFullName><sTel1></sTel1></Table>";
                            }
                        }
                        sResult += "</NewDataSet>";
                    }
                    catch { }
                }
            }
            // Same height calculation as Load: 190 pixels less than the browser.
            int iHeight = _WebBrowser.Height - 190;
            sResult = sResult.Replace("<NewDataSet>", "<NewDataSet>" + "<iHeight>" + iHeight.ToString() + "</iHeight>");
            sResult = sResult.Replace("<NewDataSet>", "<NewDataSet>" + "<iLang>" + _Settings.iLang.ToString() + "</iLang>");
            sResult = sResult.Replace("<Table>", "<Table>" + "<iLang>" + _Settings.iLang.ToString() + "</iLang>");
            if (iRows > 0)
            {
                sResult = sResult.Replace("<NewDataSet>", "<NewDataSet>" + "<iListCount>" + iRows.ToString() + "</iListCount>");
            }

            sXml = sResult;
            // As in Load, parsing happens outside the try block, so malformed XML throws to the
            // caller.
            doc.LoadXml(sResult);
            if (_Settings.transform == null)
            {
                _Settings.transform = new XslCompiledTransform();
            }
            // Shares the transform object with Load, and reloads the stylesheet into it on each
            // call.
            XslCompiledTransform transform = _Settings.transform;
            try
            {
                transform.Load(sXslPath);
                transform.Transform((IXPathNavigable)doc, null,
                    (TextWriter)stringWriter);
                sHtmlResult = stringWriter.ToString();
                sHtmlResult = sHtmlResult.Replace("ClientList_Click(this)",
                    "window.external.ClientList_Click(this.id)");
                sHtmlResult = sHtmlResult.Replace("Images",
                    _Settings.Token.sImagesDir);
            }
            catch (Exception ex)
            {
                CLogger.LogErr("CClientList transform.Load(xslPath): " + sResult, ex);
            }
            // Writes the HTML into the same Content element Load uses, replacing whatever list is
            // shown there.
            HtmlElement element = _WebBrowser.Document.GetElementById("Content");
            if (element != null)
                element.InnerHtml = sHtmlResult;
            return sXml;
        }


        /// <summary>
        /// Moves the row marker: clears the image in the previous row and shows one in the newly
        /// selected row, finding both by ids of the form imgMark;item;client, for example
        /// imgMark;3;42. Always returns true.
        /// </summary>
        public bool MarkClient(short iItemId, int iClientId, int iPrevClientId, short iPrevItemId)
        {
            //check out icon display
            HtmlElement scriptEl = _WebBrowser.Document.GetElementById("imgMark;" +
                    iPrevItemId.ToString() + ";" + iPrevClientId.ToString());
            // A previous row that is not on the page is skipped, so 0 or any missing id can be
            // passed when there was no earlier selection.
            if (scriptEl != null)
            {
                scriptEl.InnerHtml = "";
            }
            // The new row is looked up the same way; if it is not found, nothing is marked and
            // nothing receives focus.
            scriptEl = _WebBrowser.Document.GetElementById("imgMark;" + iItemId.ToString() +
                ";" + iClientId.ToString());
            if (scriptEl != null)
            {
                // Hebrew uses CheckIn.png and every other language uses CheckOut.png, both taken
                // from the token's image directory.
                if (_Settings.Token.eLang == eLang_t.Heb)
                {
                    scriptEl.InnerHtml = "<img src=\"" +
          _Settings.Token.sImagesDir + "CheckIn.png\" />";
                }
                else
                {
                    scriptEl.InnerHtml = "<img src=\"" +
                        _Settings.Token.sImagesDir + "CheckOut.png\" />";
                }
                // Focus moves to the marked cell.
                scriptEl.Focus();
            }
            return true;
        }

    }
}
