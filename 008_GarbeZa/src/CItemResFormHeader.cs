/*
 * Holds an item's header details for a reservation form: names, city, phones, fax, email and web
 * site. It moves them between the database, a caret-separated string and XML. LoadFromDB fills the
 * fields from a query text stored in the database, replaces names with per-branch, per-language
 * parameters for a nonzero branch, and then reads the web site from reservation terms settings.
 * ToString and FromString share one field order, and both sXml overloads emit the same ItemHeader
 * layout, either as a standalone document or under a caller's root element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using EZMisc;
using System.Collections;

namespace GarbeZa
{
    /// <summary>
    /// class CItemResFormHeader
    /// </summary>
    public class CItemResFormHeader
    {
        #region "member classes/members"
        public short iItemId = 0;
        public string sItemName = "";
        /// <summary>
        /// Second-language name. Both XML methods use sItemName in its place when it is empty.
        /// </summary>
        public string sItemName_1 = "";
        public string sCityName = "";
        /// <summary>
        /// Second-language city name, with the same empty-string fallback to sCityName in the XML
        /// methods.
        /// </summary>
        public string sCityName_1 = "";
        public string sTel1 = "";
        public string sTel2 = "";
        public string sFax = "";
        public string sEmailAdd = "";
        public string sWebSite = "";
        #endregion//member clases/members

        #region "public methods/properties"
        /// <summary>
        /// CItemResFormHeader
        /// </summary>
        public CItemResFormHeader()
        {

        }//CItemResFormHeader

        /// <summary>
        /// make string - passed via DOM
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            // Writes the ten fields in order, each followed by ^, then three more carets, 13 in
            // all. A header with only id 5, name Name, city City and tel1 03 gives
            // 5^Name^^City^^03^^^^^^^^. Values must not contain ^, because FromString splits on it
            // and every later field would shift.
            string sOut = "";
            sOut += iItemId.ToString() + "^";
            sOut += sItemName + "^";
            sOut += sItemName_1 + "^";
            sOut += sCityName + "^";
            sOut += sCityName_1 + "^";
            sOut += sTel1 + "^";
            sOut += sTel2 + "^";
            sOut += sFax + "^";
            sOut += sEmailAdd + "^";
            sOut += sWebSite + "^";
            sOut += "^";
            sOut += "^";
            sOut += "^";
            return sOut;
        }//ToString

        /// <summary>
        /// make from string - received from DOM
        /// </summary>
        /// <param name="s">string</param>
        /// <returns>true</returns>
        public bool FromString(string s)
        {
            bool bRes = true;
            try
            {
                // Splitting ToString output gives 14 parts. Only the first ten are read, and the
                // trailing empty parts are ignored.
                string[] sAr = s.Split(Convert.ToChar("^"));
                int ii = 0;

                // A non-numeric id or fewer than ten parts throws, and the method returns false.
                // Fields assigned before the failure keep their new values.
                iItemId = Convert.ToInt16(sAr[ii++]);
                sItemName = sAr[ii++];
                sItemName_1 = sAr[ii++];
                sCityName = sAr[ii++];
                sCityName_1 = sAr[ii++];
                sTel1 = sAr[ii++];
                sTel2 = sAr[ii++];
                sFax = sAr[ii++];
                sEmailAdd = sAr[ii++];
                sWebSite = sAr[ii++];
            }
            catch
            {
                bRes = false;
            }
            return bRes;
        }//FromString

        /// <summary>
        /// sXml
        /// </summary>
        /// <returns>doc xml</returns>
        public string sXml()
        {
            // Builds a new document with ItemHeader as its root and one child element per field,
            // and returns its markup as a string.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);

            //ROOTNODE
            XmlElement xn;
            XmlText xt;
            XmlElement xnItemHeader = xmlDoc.CreateElement("ItemHeader");
            xmlDoc.AppendChild(xnItemHeader);

            xn = xmlDoc.CreateElement("iItemId");
            xt = xmlDoc.CreateTextNode(iItemId.ToString());
            xn.AppendChild(xt);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sItemName");
            xt = xmlDoc.CreateTextNode(sItemName);
            xn.AppendChild(xt);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sItemName_1");
            // The element is empty only when both sItemName_1 and sItemName are empty.
            xt = xmlDoc.CreateTextNode(sItemName_1.Length > 0 ? sItemName_1 : sItemName);
            xn.AppendChild(xt);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sCityName");
            xt = xmlDoc.CreateTextNode(sCityName);
            xn.AppendChild(xt);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sCityName_1");
            xt = xmlDoc.CreateTextNode(sCityName_1.Length > 0 ? sCityName_1 : sCityName);
            xn.AppendChild(xt);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sTel1");
            xt = xmlDoc.CreateTextNode(sTel1);
            xn.AppendChild(xt);
            xnItemHeader.AppendChild(xn);

            // Each phone, fax and email element is followed by a _Len element with its character
            // count, so sTel1 03-1234567 gives 10. sWebSite has no such element.
            xn = xmlDoc.CreateElement("sTel1_Len");
            xt = xmlDoc.CreateTextNode(sTel1.Length.ToString());
            xn.AppendChild(xt);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sTel2");
            xt = xmlDoc.CreateTextNode(sTel2);
            xn.AppendChild(xt);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sTel2_Len");
            xt = xmlDoc.CreateTextNode(sTel2.Length.ToString());
            xn.AppendChild(xt);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sFax");
            xt = xmlDoc.CreateTextNode(sFax);
            xn.AppendChild(xt);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sFax_Len");
            xt = xmlDoc.CreateTextNode(sFax.Length.ToString());
            xn.AppendChild(xt);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sEmailAdd");
            xt = xmlDoc.CreateTextNode(sEmailAdd);
            xn.AppendChild(xt);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sEmailAdd_Len");
            xt = xmlDoc.CreateTextNode(sEmailAdd.Length.ToString());
            xn.AppendChild(xt);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sWebSite");
            xt = xmlDoc.CreateTextNode(sWebSite);
            xn.AppendChild(xt);
            xnItemHeader.AppendChild(xn);

            return xmlDoc.OuterXml;
        }//sXml

        /// <summary>
        /// sXml
        /// </summary>
        /// <param name="xmlDoc">xmlDoc</param>
        /// <param name="RootNode">RootNode</param>
        public void sXml(ref XmlDocument xmlDoc, ref XmlElement RootNode)
        {
            // Builds the same elements and fallbacks as the parameterless overload, but appends
            // them under the caller's RootNode in the caller's document. Neither ref parameter is
            // reassigned, so the caller's references are unchanged.
            System.Xml.XmlElement xn;
            System.Xml.XmlElement xnItemHeader = xmlDoc.CreateElement("ItemHeader");
            RootNode.AppendChild(xnItemHeader);

            xn = xmlDoc.CreateElement("iItemId");
            System.Xml.XmlText xt1 = xmlDoc.CreateTextNode(iItemId.ToString());
            xn.AppendChild(xt1);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sItemName");
            System.Xml.XmlText xt2 = xmlDoc.CreateTextNode(sItemName);
            xn.AppendChild(xt2);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sItemName_1");
            xt2 = xmlDoc.CreateTextNode(sItemName_1.Length > 0 ? sItemName_1 : sItemName);
            xn.AppendChild(xt2);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sCityName");
            System.Xml.XmlText xt3 = xmlDoc.CreateTextNode(sCityName);
            xn.AppendChild(xt3);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sCityName_1");
            xt3 = xmlDoc.CreateTextNode(sCityName_1.Length > 0 ? sCityName_1 : sCityName);
            xn.AppendChild(xt3);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sTel1");
            System.Xml.XmlText xt4 = xmlDoc.CreateTextNode(sTel1);
            xn.AppendChild(xt4);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sTel1_Len");
            xt4 = xmlDoc.CreateTextNode(sTel1.Length.ToString());
            xn.AppendChild(xt4);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sTel2");
            xt4 = xmlDoc.CreateTextNode(sTel2);
            xn.AppendChild(xt4);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sTel2_Len");
            xt4 = xmlDoc.CreateTextNode(sTel2.Length.ToString());
            xn.AppendChild(xt4);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sFax");
            xt4 = xmlDoc.CreateTextNode(sFax);
            xn.AppendChild(xt4);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sFax_Len");
            xt4 = xmlDoc.CreateTextNode(sFax.Length.ToString());
            xn.AppendChild(xt4);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sEmailAdd");
            xt4 = xmlDoc.CreateTextNode(sEmailAdd);
            xn.AppendChild(xt4);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sEmailAdd_Len");
            xt4 = xmlDoc.CreateTextNode(sEmailAdd.Length.ToString());
            xn.AppendChild(xt4);
            xnItemHeader.AppendChild(xn);

            xn = xmlDoc.CreateElement("sWebSite");
            xt4 = xmlDoc.CreateTextNode(sWebSite);
            xn.AppendChild(xt4);
            xnItemHeader.AppendChild(xn);
        }//sXml
        #endregion//public methods/properties

        #region "public events"

        #endregion//public events

        #region "private members"

        #endregion//private members

        #region "public nested classes"

        #endregion//public nested classes

        #region "private nested classes"

        #endregion//private nested classes

        #region "private nested structures"

        #endregion//private nested structures

        #region "private nested enums"

        #endregion//private nested enums

        #region Constructor/Destructor

        #endregion//Constructor/Destructor
        #region "overrides"

        #endregion//overrides
        #region "private events"

        #endregion//private events

        /// <summary>
        /// LoadFromDB
        /// </summary>
        /// <param name="_Token">_Token</param>
        /// <param name="a_iItemId">a_iItemId</param>
        /// <param name="_mdb">_mdb</param>
        /// <param name="a_iLang">a_iLang</param>
        /// <param name="iItemBranchId">iItemBranchId</param>
        /// <returns>true</returns>
        public bool LoadFromDB(CInfoToken _Token, short a_iItemId, EZdb.CMdb _mdb, short a_iLang, short iItemBranchId)
        {
            bool bRes = false;
            try
            {
                // Keeps one connection open across the several queries below. The finally block
                // turns this off again even when a query throws.
                _mdb.bKeepConnOpen = true;
                string sSQL = "";
                string[] sAr;

                #region"header db info"
                // The ReservationForm query text holds several statements separated by ~. Index 8
                // is used for branch 0 and index 9 for any other branch id. A text with fewer
                // segments throws, and the method returns false.
                sSQL = _mdb.SQLQuery("ReservationForm");//get sql
                sAr = sSQL.Split(Convert.ToChar("~"));//check ar
                #endregion//header db info
                if (iItemBranchId == 0)
                {
                    sSQL = sAr[8];
                    // Placeholders are replaced as plain text, so @iItemId becomes 5 and @iLang
                    // becomes 2 for item 5 in language 2.
                    sSQL = sSQL.Replace("@iItemId", a_iItemId.ToString());
                    sSQL = sSQL.Replace("@iLang", a_iLang.ToString());
                    // If the first table has no row, bRes stays false and the fields keep their
                    // previous values.
                    DataSet ds = _mdb.ds(sSQL);
                    if (ds.Tables.Count > 0)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            this.iItemId = a_iItemId;
                            sItemName = ds.Tables[0].Rows[0]["sItemName"].ToString();
                            sItemName_1 = ds.Tables[0].Rows[0]["sItemName_1"].ToString();
                            // A non-empty second-language name replaces sItemName, so both fields
                            // hold it. sCityName_1 is not set on this path and keeps any earlier
                            // value.
                            if (sItemName_1 != null && sItemName_1.Length > 0)
                            {
                                this.sItemName = sItemName_1;
                            }
                            this.sCityName = ds.Tables[0].Rows[0]["sCityName"].ToString();
                            this.sTel1 = ds.Tables[0].Rows[0]["sTel1"].ToString();
                            this.sTel2 = ds.Tables[0].Rows[0]["sTel2"].ToString();
                            this.sFax = ds.Tables[0].Rows[0]["sFax"].ToString();
                            this.sEmailAdd = ds.Tables[0].Rows[0]["sEmailAdd"].ToString();
                            bRes = true;
                        }//if (ds.Tables[0].Rows.Count > 0)
                        else
                        {
                            bRes = false;
                        }
                    }//if (ds.Tables.Count > 0)
                    else
                    {
                        bRes = false;
                    }
                }//if (iItemBranchId == 0)
                else
                {
                    // This path also runs for negative branch ids. Then the flag lookup is skipped
                    // and sBranch stays empty.
                    int iFlag = 0;
                    string sBranch = "";
                    if (iItemBranchId > 0)
                    {
                        iFlag = _mdb.ExecuteIntScalar(string.Format("select iFlag from ItemBranches where iItemId = {0} and iItemBranchId = {1}", a_iItemId, iItemBranchId));
                        // 12 + 4 is 16, so sBranch is set here only when that bit of the branch
                        // flag is clear. Flag 8 gives BR.3_ for branch 3, and flag 16 leaves it
                        // empty.
                        if ((iFlag & (12 + 4)) == 0)
                        {
                            sBranch = "BR." + iItemBranchId.ToString() + "_";
                        }
                    }

                    sSQL = sAr[9];
                    sSQL = sSQL.Replace("@iItemId", a_iItemId.ToString());
                    sSQL = sSQL.Replace("@iLang", a_iLang.ToString());
                    sSQL = sSQL.Replace("@iItemBranchId", iItemBranchId.ToString());
                    DataSet ds = _mdb.ds(sSQL);
                    if (ds.Tables.Count > 0)
                    {
                        if (ds.Tables[0].Rows.Count > 0)
                        {
                            this.iItemId = a_iItemId;
                            sItemName = ds.Tables[0].Rows[0]["sItemName"].ToString();
                            // DataRow values become strings through ToString, so a database null
                            // becomes an empty string.
                            if (null == sItemName) sItemName = "";
                            sItemName_1 = ds.Tables[0].Rows[0]["sItemName_1"].ToString();
                            if (null == sItemName_1) sItemName_1 = sItemName;
                            sCityName = ds.Tables[0].Rows[0]["sCityName"].ToString();
                            if (null == sCityName) sCityName = "";
                            sCityName_1 = sCityName;
                            this.sTel1 = ds.Tables[0].Rows[0]["sTel1"].ToString();
                            this.sTel2 = ds.Tables[0].Rows[0]["sTel2"].ToString();
                            this.sFax = ds.Tables[0].Rows[0]["sFax"].ToString();
                            this.sEmailAdd = ds.Tables[0].Rows[0]["sEmailAdd"].ToString();

                            if (iItemBranchId > 0)
                            {
                                // Sets the branch prefix for any positive branch id before the
                                // parameter names below are built.
                                sBranch = "BR." + iItemBranchId.ToString() + "_";
                            }

                            // Builds parameter names such as ItemBranchName_BR.2_LG.1 for branch 2
                            // in language 1, or ItemBranchName_LG.1 without a prefix. An empty
                            // parameter keeps the name read from the query, and either way
                            // sItemName and sItemName_1 end up equal.
                            string sCN = "ItemBranchName_" + sBranch + "LG." + a_iLang.ToString();
                            sItemName_1 = _mdb.GetParam(a_iItemId, sCN);
                            if (sItemName_1 == null || sItemName_1.Length == 0)
                            {
                                sItemName_1 = sItemName;
                            }
                            sItemName = sItemName_1;

                            // A non-empty city parameter replaces both city fields. Otherwise
                            // sCityName_1 remains the copy of sCityName made above.
                            sCN = "ItemBranchCityName_" + sBranch + "LG." + a_iLang.ToString();
                            string sItemName_1New = _mdb.GetParam(a_iItemId, sCN);
                            if (null != sItemName_1New && sItemName_1New.Length > 0)
                            {
                                sCityName = sCityName_1 = sItemName_1New;
                            }
                            bRes = true;
                        }//if (ds.Tables[0].Rows.Count > 0)
                        else
                        {
                            bRes = false;
                        }
                    }//if (ds.Tables.Count > 0)
                    else
                    {
                        bRes = false;
                    }
                }//of else non standard branch

                // The branch flag is read again and passed to the settings lookup as the mode.
                // Branch 0 or a negative id uses mode 0.
                int iOsMode = 0;//regular
                if (iItemBranchId > 0)
                {
                    iOsMode = _mdb.ExecuteIntScalar(string.Format("select iFlag from ItemBranches where iItemId = {0} and iItemBranchId = {1}", a_iItemId, iItemBranchId));//os mode
                }
                // The web site lookup runs even when the header query found no row. An exception
                // here is swallowed and does not change bRes, so a loaded header still returns
                // true with sWebSite unchanged.
                GarbeZa.MyClasses.CResTermsSettings ResTermsSettings = new GarbeZa.MyClasses.CResTermsSettings(_Token, _mdb, null);
                ResTermsSettings.Fill(GarbeZa.MyClasses.eResTermsSettings_LineType_t.WebSiteAddress);

                List<MyClasses.CResTermsSetting> lstResTermsSetting = ResTermsSettings.GetValues(a_iItemId, iItemBranchId, a_iLang, MyClasses.eResTermsSettings_LineType_t.WebSiteAddress, iOsMode, eOrderLineType_t.Unknown, false, false, false, Convert.ToInt16(0), Convert.ToInt16(0), new ArrayList());
                for (int ii = 0; ii < lstResTermsSetting.Count; ii++)
                {
                    MyClasses.CResTermsSetting oResTermsSetting = lstResTermsSetting[ii];
                    // Each returned setting is cast to the web-site type, and the loop leaves
                    // sWebSite holding the value of the last element. An empty list leaves it
                    // unchanged.
                    sWebSite = ((GarbeZa.MyClasses.CResTermsSetting_WebSiteAddress)oResTermsSetting).sValue;
                }
            }//try
            catch { }
            finally
            {
                _mdb.bKeepConnOpen = false;
            }
            return bRes;
        }//LoadFromDB

        #region Constructor/Destructor

        #endregion//Constructor/Destructor
    }//class CItemResFormHeader
}
