/*
 * Holds one item's contact header (names, city, phones, fax, email, website, SMS credit) and moves
 * it between a database load, a caret-delimited string and XML. LoadFromDB fills the public fields
 * from the first row of the item info DataSet. It can then override name and city from branch
 * parameters and sets the website from the terms settings. ToString and FromString round-trip the
 * first ten fields, and the two sXml overloads emit them as XML, either as a standalone string or
 * appended into a caller's document. The fields are plain public state, so values from an earlier
 * load stay in place when a later load finds no row.
 */
using EldeTro;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

namespace GalvaRix
{
    public class CItemResFormHeader
    {
        /// <summary>
        /// Only LoadFromDB reads this data-access object; the string and XML methods never touch
        /// it.
        /// </summary>
        private BCDBInterface _DBInterface;

        public CItemResFormHeader(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        // Returned from Function LoadFromDB
        public short iItemId;

        /// <summary>
        /// The string fields default to empty so the Length checks in the sXml methods work before
        /// any load; a field set to null from outside would throw there.
        /// </summary>
        public string sItemName = "";
        public string sItemName_1 = "";
        public string sCityName = "";
        public string sCityName_1 = "";
        public string sTel1 = "";
        public string sTel2 = "";
        public string sFax = "";
        public string sEmailAdd = "";
        public string sWebSite = "";
        /// <summary>
        /// Filled only by LoadFromDB and written by neither ToString nor FromString, so it does not
        /// survive a string round trip.
        /// </summary>
        public int iSMSCredit = 0;

        /// <summary>
        /// Writes ten fields in declaration order, each followed by '^', then three empty slots,
        /// giving thirteen carets in all; an id of 5 with every string empty becomes "5" followed
        /// by thirteen '^'. A value that itself contains '^' shifts every later field when read
        /// back.
        /// </summary>
        public override string ToString()
        {
            string sValue = "";
            sValue = sValue + iItemId.ToString() + "^";
            sValue = sValue + sItemName + "^";
            sValue = sValue + sItemName_1 + "^";
            sValue = sValue + sCityName + "^";
            sValue = sValue + sCityName_1 + "^";
            sValue = sValue + sTel1 + "^";
            sValue = sValue + sTel2 + "^";
            sValue = sValue + sFax + "^";
            sValue = sValue + sEmailAdd + "^";
            sValue = sValue + sWebSite + "^";
            sValue = sValue + "" + "^";
            sValue = sValue + "" + "^";
            sValue = sValue + "" + "^";
            return sValue;
        }

        /// <summary>
        /// Reads the ten fields back in the order ToString wrote them; the trailing empty slots are
        /// ignored.
        /// </summary>
        public bool FromString(string s)
        {
            bool bRet = true;

            try
            {
                int i = 0;
                // The thirteen-caret string splits into fourteen parts, of which indexes 0 to 9
                // are used.
                string[] apa = s.Split(Convert.ToChar("^"));
                // A non-numeric or out-of-range id, a null input or fewer than ten parts throws
                // into the catch and returns false, and fields assigned before the failing index
                // keep their new values.
                iItemId = Convert.ToInt16(apa[i]); i++;
                sItemName = System.Convert.ToString(apa[i]); i++;
                sItemName_1 = System.Convert.ToString(apa[i]); i++;
                sCityName = System.Convert.ToString(apa[i]); i++;
                sCityName_1 = System.Convert.ToString(apa[i]); i++;
                sTel1 = System.Convert.ToString(apa[i]); i++;
                sTel2 = System.Convert.ToString(apa[i]); i++;
                sFax = System.Convert.ToString(apa[i]); i++;
                sEmailAdd = System.Convert.ToString(apa[i]); i++;
                sWebSite = System.Convert.ToString(apa[i]); i++;
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Builds a standalone ItemHeader document and returns its OuterXml. Each phone, fax, email
        /// and website element is followed by a _Len element with its character count, so an sTel1
        /// of "12345" gives an sTel1_Len of 5.
        /// </summary>
        public string sXml()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);

            XmlElement rootNode, newNode;
            XmlText textNode;

            rootNode = xmlDoc.CreateElement("ItemHeader");
            xmlDoc.AppendChild(rootNode);

            newNode = xmlDoc.CreateElement("iItemId");
            textNode = xmlDoc.CreateTextNode(this.iItemId.ToString());
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sItemName");
            textNode = xmlDoc.CreateTextNode(this.sItemName);
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sItemName_1");
            // The _1 element falls back to sItemName when sItemName_1 is empty, so it carries a
            // value whenever the base name is set; sCityName_1 follows the same rule.
            textNode = xmlDoc.CreateTextNode(sItemName_1.Length > 0 ? this.sItemName_1 : this.sItemName);
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sCityName");
            textNode = xmlDoc.CreateTextNode(this.sCityName);
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sCityName_1");
            textNode = xmlDoc.CreateTextNode(sCityName_1.Length > 0 ? this.sCityName_1 : this.sCityName);
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sTel1");
            textNode = xmlDoc.CreateTextNode(this.sTel1);
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sTel1_Len");
            textNode = xmlDoc.CreateTextNode(this.sTel1.Length.ToString());
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sTel2");
            textNode = xmlDoc.CreateTextNode(this.sTel2);
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sTel2_Len");
            textNode = xmlDoc.CreateTextNode(this.sTel2.Length.ToString());
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sFax");
            textNode = xmlDoc.CreateTextNode(this.sFax);
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sFax_Len");
            textNode = xmlDoc.CreateTextNode(this.sFax.Length.ToString());
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sEmailAdd");
            textNode = xmlDoc.CreateTextNode(this.sEmailAdd);
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sEmailAdd_Len");
            textNode = xmlDoc.CreateTextNode(this.sEmailAdd.Length.ToString());
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sWebSite");
            textNode = xmlDoc.CreateTextNode(this.sWebSite);
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sWebSite_Len");
            textNode = xmlDoc.CreateTextNode(this.sWebSite.Length.ToString());
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            return xmlDoc.OuterXml;
        }

        /// <summary>
        /// Uses the same element layout as the string overload, plus bIsEnglishName, but appends a
        /// new ItemHeader element under the caller's RootNode in the caller's document and returns
        /// nothing.
        /// </summary>
        public void sXml(ref XmlDocument xmlDoc, ref XmlElement RootNode)
        {
            XmlElement newNode, rootNode;
            XmlText textNode;

            rootNode = xmlDoc.CreateElement("ItemHeader");
            RootNode.AppendChild(rootNode);

            newNode = xmlDoc.CreateElement("iItemId");
            textNode = xmlDoc.CreateTextNode(this.iItemId.ToString());
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sItemName");
            textNode = xmlDoc.CreateTextNode(this.sItemName);
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            // bIsEnglishName is written as "1" when CStr._bHebExists returns false for sItemName,
            // and as "0" otherwise.
            var bIsEng = !CStr._bHebExists(sItemName);

            newNode = xmlDoc.CreateElement("bIsEnglishName");

            textNode = xmlDoc.CreateTextNode(bIsEng ? "1" : "0");
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sItemName_1");
            textNode = xmlDoc.CreateTextNode(sItemName_1.Length > 0 ? this.sItemName_1 : this.sItemName);
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sCityName");
            textNode = xmlDoc.CreateTextNode(this.sCityName);
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sCityName_1");
            textNode = xmlDoc.CreateTextNode(sCityName_1.Length > 0 ? this.sCityName_1 : this.sCityName);
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sTel1");
            textNode = xmlDoc.CreateTextNode(this.sTel1);
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sTel1_Len");
            textNode = xmlDoc.CreateTextNode(this.sTel1.Length.ToString());
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sTel2");
            textNode = xmlDoc.CreateTextNode(this.sTel2);
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sTel2_Len");
            textNode = xmlDoc.CreateTextNode(this.sTel2.Length.ToString());
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sFax");
            textNode = xmlDoc.CreateTextNode(this.sFax);
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);
            // The trim happens after the sFax element is written. sFax_Len therefore counts the
            // trimmed text, and the field stays trimmed after the call.
            this.sFax = this.sFax.Trim();

            newNode = xmlDoc.CreateElement("sFax_Len");
            textNode = xmlDoc.CreateTextNode(this.sFax.Length.ToString());
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sEmailAdd");
            textNode = xmlDoc.CreateTextNode(this.sEmailAdd);
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sEmailAdd_Len");
            textNode = xmlDoc.CreateTextNode(this.sEmailAdd.Length.ToString());
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sWebSite");
            textNode = xmlDoc.CreateTextNode(this.sWebSite);
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            newNode = xmlDoc.CreateElement("sWebSite_Len");
            textNode = xmlDoc.CreateTextNode(this.sWebSite.Length.ToString());
            newNode.AppendChild(textNode);
            rootNode.AppendChild(newNode);

            return;
        }

        /// <summary>
        /// Sets iItemId, fills the fields for the given item, branch and language, and returns true
        /// only when the item info query returns at least one row.
        /// </summary>
        public bool LoadFromDB(short a_iItemId, short a_iLang, short iItemBranchId)
        {
            bool bRet = false;
            int iItemBranchFlag = 0;

            iItemId = a_iItemId;

            // Runs outside the try block, so an exception from WhoAmI reaches the caller instead
            // of becoming a false result.
            _DBInterface.WhoAmI(iItemId);

            try
            {
                string sRateIndex = "";

                // Every failure in this block is swallowed, including a missing column. The result
                // is whatever bRet held when the exception occurred, so a failure in the website
                // step after a row was read still returns true.
                DataSet ds = _DBInterface.dsResItemInfo(a_iItemId, iItemBranchId, a_iLang);

                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    sItemName = ds.Tables[0].Rows[0]["sItemName"].ToString().Trim();
                    sItemName_1 = ds.Tables[0].Rows[0]["sItemName_1"].ToString().Trim();
                    // A non-empty sItemName_1 replaces sItemName, so in that case both hold the
                    // same text after the load.
                    if (sItemName_1 != null && sItemName_1.Length > 0)
                    {//Language code 1
                        sItemName = sItemName_1;
                    }

                    sCityName = ds.Tables[0].Rows[0]["sCityName"].ToString().Trim();
                    sTel1 = ds.Tables[0].Rows[0]["sTel1"].ToString().Trim();
                    sTel2 = ds.Tables[0].Rows[0]["sTel2"].ToString().Trim();
                    sFax = ds.Tables[0].Rows[0]["sFax"].ToString().Trim();
                    // Asterisks are removed from the email address as well as surrounding
                    // whitespace.
                    sEmailAdd = ds.Tables[0].Rows[0]["sEmailAdd"].ToString().Trim().Replace("*", "");
                    try
                    {
                        // A null or non-numeric credit leaves iSMSCredit at its previous value.
                        iSMSCredit = Convert.ToInt32(ds.Tables[0].Rows[0]["iSMSCredit"]);
                    }
                    catch
                    {
                        //no exception here
                    }

                    // Branch overrides apply only for a positive branch id; with zero or a
                    // negative id the row values are final.
                    if (iItemBranchId > 0)
                    {
                        try
                        {
                            // If the branch lookup throws or returns no rows, iItemBranchFlag
                            // stays 0, and that value is also passed to GetAllValues below.
                            iItemBranchFlag = Convert.ToInt32(_DBInterface.dvItemBranches(iItemId, iItemBranchId)[0]["iFlag"]);
                        }
                        catch
                        {
                            //no action here
                        }

                        if ((iItemBranchFlag & (int)EldeTro.eItemBranches_Flag_t._BranchName_IsNotKey) == 0)
                        {
                            sRateIndex = "BR." + iItemBranchId.ToString() + "_";
                        }
                        if (iItemBranchId > 0)
                        {
                            sRateIndex = "BR." + iItemBranchId.ToString() + "_";
                        }
                        // For branch 3 and language 2 the key is "ItemBranchName_BR.3_LG.2"; the
                        // city key uses the same suffix.
                        string sRate = "ItemBranchName_" + sRateIndex + "LG." + a_iLang.ToString();
                        sItemName_1 = _DBInterface.GetParam(a_iItemId, sRate);
                        // An empty branch name parameter falls back to the name taken from the
                        // row.
                        if (sItemName_1 == null || sItemName_1.Length == 0)
                        {
                            sItemName_1 = sItemName;
                        }
                        sItemName = sItemName_1;
                        sRate = "ItemBranchCityName_" + sRateIndex + "LG." + a_iLang.ToString();
                        string sCityName_tmp = _DBInterface.GetParam(a_iItemId, sRate);
                        // A branch city overrides both sCityName and sCityName_1; without one
                        // neither changes, and sCityName_1 keeps whatever it held before.
                        if (!string.IsNullOrEmpty(sCityName_tmp))
                        {
                            sCityName_1 = sCityName = sCityName_tmp;
                        }
                    }
                    bRet = true;
                }
                else
                {
                    bRet = false;
                }

                // The website lookup runs even when no row was found, using iItemBranchFlag as set
                // above.
                CResTerms oResTerms = new CResTerms(_DBInterface);

                oResTerms.Fill(iItemId, eResTermsSettings_LineType_t.WebSiteAddress);
                List<BCResTermsSetting> lstWebSite = oResTerms.GetAllValues(iItemId, iItemBranchId, a_iLang, eResTermsSettings_LineType_t.WebSiteAddress, iItemBranchFlag);
                // Each entry is cast to CResTermsSetting_WebSiteAddress and the last one wins. An
                // entry of another type throws into the outer catch, and an empty list leaves
                // sWebSite unchanged.
                for (int i = 0; i < lstWebSite.Count; i++)
                {
                    BCResTermsSetting oSetting = lstWebSite[i];
                    CResTermsSetting_WebSiteAddress oWebSiteValue = (CResTermsSetting_WebSiteAddress)oSetting;
                    this.sWebSite = oWebSiteValue.sValue;
                }
            }
            catch
            {
            }

            return bRet;
        }
    }
}
