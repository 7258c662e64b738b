/*
 * Loads the display settings for one item and branch's reservation confirmation, then writes them
 * as child elements of an XML node for later rendering. Fill reads keyed parameters through the
 * database interface, plus the branch flag and the logo entry from the reservation terms settings,
 * and stores everything in public fields. Xml then serializes a subset of those fields. Xml reads
 * Item and the database interface, which only Fill assigns, so Fill must run first on the same
 * instance. When the logo comes from the site, sLogo_FromSite probes an images URL with HEAD
 * requests, first in the branch folder and then in the head office folder.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using EldeTro;

namespace GalvaRix
{
    public class ResConfirmationParams
    {
        /// <summary>
        /// Read once per process from the "Images.Url" app setting, with a built-in fallback. The
        /// item id is appended directly to it, so the value needs a trailing slash.
        /// </summary>
        private static readonly string sImagesUrl = System.Configuration.ConfigurationManager.AppSettings["Images.Url"] ?? "https://secure.logohost.example/Images/";
        /// <summary>
        /// if we order a reservation we have confirmation
        /// </summary>
        public bool Fill(EldeTro.BCDBInterface a_DBInterface, short iItemId, short iItemBranchId)
        {
            // Stored first because every later step, and Xml afterwards, goes through this
            // interface. Any exception that escapes the inner handlers lands in the outer catch
            // and makes Fill return false. Fields assigned before the failure keep their values
            // and the rest stay at their defaults.
            _DBInterface = a_DBInterface;
            string sParam = "";
            int iResTermsFlag = 0;

            bool b = true;
            //
            //DIV override parmaeters if we are on branch 
            //
            try
            {
                // Only a branch (id above zero) supplies a flag. It comes from iFlag in the first
                // row and becomes 0 when the view is empty or the value cannot be converted. The
                // flag is later passed to the terms lookup.
                if (iItemBranchId > 0)
                {
                    System.Data.DataView dvItemBranch = _DBInterface.dvItemBranches(iItemId, iItemBranchId);
                    try
                    {
                        iResTermsFlag = Convert.ToInt32(dvItemBranch[0]["iFlag"]);
                    }
                    catch
                    {
                        iResTermsFlag = 0;
                    }
                }
                //
                //DIV
                //
                bDoNotDisplaySigniture = _DBInterface.GetParam(iItemId, "bResConf_DoNotDisplaySigniture") == true.ToString();
                bDoNotDisplaySIName = _DBInterface.GetParam(iItemId, "bResConf_DoNotDisplaySIName") == true.ToString();
                bDoNotDisplayRoomsName = _DBInterface.GetParam(iItemId, "bResConf_DoNotDisplayRoomName") == true.ToString();
                bDonNotDisplayNightCount = _DBInterface.GetParam(iItemId, "bResConf_DoNotDisplayNightsCount") == true.ToString();



                // Only the exact text "0" turns this off; any other value, including a missing
                // one, keeps the field's default of true.
                if (_DBInterface.GetParam(iItemId, "MnthlyPay_CoordinatePayments") == "0")
                {
                    this.bMnthlyPay_CoordinatePayments = false;
                }

                sParam = "bResConf_ExtendedSignature";
                bool b1 = _DBInterface.GetParam(iItemId, sParam) == true.ToString();
                bExtendedSignature = b1;
                try
                {
                    // A missing value converts to 0, and non-numeric text throws and is also
                    // mapped to 0.
                    iExtendedSignature_BySalesSegment = Convert.ToInt32(_DBInterface.GetParam(iItemId, "iResComf_ExtSignature_iSalesSegment"));
                }
                catch
                {
                    iExtendedSignature_BySalesSegment = 0;
                }

                bNotDisplayCCDetails = _DBInterface.GetParam(iItemId, "bResConf_DoNotDisplayCCDetails") == true.ToString();
                bEventsNConferences = _DBInterface.GetParam(iItemId, "bEventsNConferences") == true.ToString();

                // The branch prefix is appended to the key, so for branch 3 the key read is
                // "ResConf_HeaderClrBR.3_", while the head office reads plain "ResConf_HeaderClr".
                String sBrnckPrefix = iItemBranchId > 0 ? "BR." + iItemBranchId.ToString() + "_" : "";
                String sClrs = _DBInterface.GetParam(iItemId, "ResConf_HeaderClr" + sBrnckPrefix);
                if (sClrs != null)
                {
                    if (sClrs.Length > 0)
                    {
                        try
                        {
                            sHeader_BK = "003c79";
                            // The value holds background and font color separated by ';', each
                            // with an optional '#'. For "#003c79;#ffffff" this gives background
                            // "003c79" and font "ffffff".
                            String[] asClrs = sClrs.Split(Convert.ToChar(";"));
                            sHeader_BK = asClrs[0];
                            sHeader_BK = sHeader_BK.Replace("#", "");
                        }
                        catch
                        {
                        }

                        // The font color is the second part. When the value has no ';' the index
                        // throws, the catch swallows it, and the "white" set just before remains.
                        try
                        {
                            sHeader_FC = "white";
                            String[] asClrs = sClrs.Split(Convert.ToChar(";"));
                            sHeader_FC = asClrs[1];
                            sHeader_FC = sHeader_FC.Replace("#", "");
                        }
                        catch
                        {
                        }
                    }
                }


                //
                //DIV
                //
                Item = _DBInterface.WhoAmI(iItemId);
                //
                // Logo
                // 
                CResTerms CResTerms = new CResTerms(_DBInterface);
                //
                CResTerms.Fill(iItemId, eResTermsSettings_LineType_t.Logo);
                List<BCResTermsSetting> Lst = new List<BCResTermsSetting>();
                // Only the first entry of the returned list is used. An empty list leaves the logo
                // fields at their defaults: no logo, width 100, null location.
                Lst = CResTerms.GetValues(iItemId, iItemBranchId, Item.iParentItemId, 0, eResTermsSettings_LineType_t.Logo, iResTermsFlag,
                    eOrderLineType_t.Reservation,
                    false, false, false, false, 0, 0, new List<int>(), new List<int>());
                if (Lst.Count > 0)
                {
                    try
                    {
                        // If the entry is not of the logo type, the cast throws and the catch
                        // skips both the path and the location settings.
                        if (((CResTermsSetting_Logo)Lst[0]).bLogo_TakeFromSite)
                        {
                            sLogoPath = sLogo_FromSite(iItemId, iItemBranchId);
                            this.bItemLogo = true;
                        }
                        else
                        {
                            // A configured local path that no longer exists falls back to the site
                            // lookup, and bItemLogo is still set to true even if that lookup
                            // returns an empty string. An empty configured path means no logo.
                            string sPath = ((CResTermsSetting_IMG)((CResTermsSetting_Logo)Lst[0])).LocalPath;
                            if (sPath.Length > 0)
                            {
                                if (System.IO.File.Exists(sPath))
                                {
                                    sLogoPath = sPath;
                                }
                                else
                                {
                                    sLogoPath = sLogo_FromSite(iItemId, iItemBranchId);
                                }
                                this.bItemLogo = true;
                            }
                            else
                            {
                                this.bItemLogo = false;
                            }
                        }

                        // Block style maps to "5", opposite float to "9", and every other style to
                        // "1".
                        if (((CResTermsSetting_Logo)Lst[0]).Style == eResTermsSettings_Style_t.BBlock)
                        {
                            sLogoLocation = "5";
                        }
                        else if (((CResTermsSetting_Logo)Lst[0]).Style == eResTermsSettings_Style_t.FFloatOposite)
                        {
                            sLogoLocation = "9";
                        }
                        else
                        {
                            sLogoLocation = "1";
                        }

                    }
                    catch
                    {
                    }

                    try
                    {
                        // Kept in its own try so an unconvertible width leaves the default of 100
                        // without affecting the path or location.
                        iLogoWidth = Convert.ToInt32(((CResTermsSetting_Logo)Lst[0]).Width);
                    }
                    catch
                    {
                    }
                }

                try
                {
                    // These reads use the id returned by WhoAmI rather than the argument. Each
                    // sits in its own try so that one failure does not stop the rest.
                    bNoTotals_Quotation = _DBInterface.GetParam(Item.iItemId, "bNoTotals_Quotation") == true.ToString();
                }
                catch { }
                try
                {
                    bGroupResForm_HideLinePrice = _DBInterface.GetParam(Item.iItemId, "bGroupResForm_HideLinePrice") == true.ToString();
                }
                catch { }
                try
                {
                    bPropertyManagement = _DBInterface.GetParam(Item.iItemId, "bPropertyManagement") == true.ToString();
                }
                catch { }

                try
                {
                    // Unlike the "True" comparisons above, Convert.ToBoolean accepts "true" in any
                    // case and treats a missing value as false. Other text, such as "1", throws
                    // and leaves the field unchanged.
                    this.bDisplay_BoardBase = Convert.ToBoolean(_DBInterface.GetParam(iItemId, "bDisplay_BoardBase"));

                }
                catch { }

                try
                {
                    this.bResForm_Display_CouponName = Convert.ToBoolean(_DBInterface.GetParam(iItemId, "bResForm_Display_CouponName"));

                }
                catch { }

                try
                {
                    this.bShow_TherapistGender = Convert.ToBoolean(_DBInterface.GetParam(iItemId, "bResForm_Display_TherapistGender"));

                }
                catch { }

                try
                {
                    this.iRefConf_ShowLineDiscount = Convert.ToInt32(_DBInterface.GetParam(Item.iItemId, "iRefConf_ShowLineDiscount"));
                }
                catch { }

                // A missing value is normalized to an empty string, so these two fields are not
                // null once Fill gets past this point.
                sAltReservationForm_0 = _DBInterface.GetParam(Item.iItemId, "sAltReservationForm_0");
                if (sAltReservationForm_0 == null)
                {
                    sAltReservationForm_0 = "";
                }
                sAltReservationForm_1 = _DBInterface.GetParam(Item.iItemId, "sAltReservationForm_1");
                if (sAltReservationForm_1 == null)
                {
                    sAltReservationForm_1 = "";
                }


                try
                {
                    // Unparseable text resets to 0, the same as the field's default.
                    this.iShowCheckInOutTime_1YesWhenDifffromDefault_2YesAllways = Convert.ToInt32(_DBInterface.GetParam(Item.iItemId, "iRefConf_ShowCheckInOutTime"));
                }
                catch
                {
                    this.iShowCheckInOutTime_1YesWhenDifffromDefault_2YesAllways = 0;
                }
            }
            catch
            {
                b = false;
            }

            return b;
        }
        /// <summary>
        /// Returns a logo URL or an empty string. For item 12 and branch 3 it probes 12/3/Logo.png
        /// and 12/3/Logo.jpg under the images URL, and only if both are absent does it probe
        /// 12/Logo.png and 12/Logo.jpg.
        /// </summary>
        public string sLogo_FromSite(Int16 iItemId, Int16 iItemBranchId)
        {
            string s = _sLogo_FromSite(iItemId, iItemBranchId);
            if ((String.IsNullOrEmpty(s)) && (iItemBranchId > 0))
            {//search in head office folder
                iItemBranchId = 0;
                s = _sLogo_FromSite(iItemId, iItemBranchId);
            }
            return s;
        }
        /// <summary>
        /// Existence is decided by a HEAD request, so no image body is downloaded. Any exception,
        /// such as an error status or a network failure, counts as not found. PNG wins over JPG
        /// when both exist.
        /// </summary>
        public string _sLogo_FromSite(Int16 iItemId, Int16 iItemBranchId)
        {
            string sImageLink = "";
            string sURL = sImagesUrl + iItemId.ToString() + (iItemBranchId > 0 ? "/" + iItemBranchId.ToString() : "") + "/Logo.png";

            System.Net.HttpWebResponse objResponse = null;
            var req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(sURL);
            req.Method = "HEAD";

            bool bFound = false;
            try
            {
                objResponse = (System.Net.HttpWebResponse)req.GetResponse();
                bFound = true;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Closing the response releases the connection whether or not the probe succeeded.
                if (objResponse != null) { objResponse.Close(); }
            }

            if (!bFound)
            {
                sURL = sImagesUrl + iItemId.ToString() + (iItemBranchId > 0 ? "/" + iItemBranchId.ToString() : "") + "/Logo.jpg";
                //
                //DIV
                //
                req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(sURL);
                req.Method = "HEAD";
                try
                {
                    // After a failed first probe objResponse is still null here, so the finally
                    // below only closes a response from this second request.
                    objResponse = (System.Net.HttpWebResponse)req.GetResponse();
                    bFound = true;
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    if (objResponse != null) { objResponse.Close(); }
                }
            }

            if (bFound)
            {
                sImageLink = sURL;
            }

            return sImageLink;
        }
        /// <summary>
        /// Appends one element per setting to RootNode, each created from xmlDoc so it belongs to
        /// that document. Flags are written as "1" or "0". Some element names are inverted relative
        /// to their fields: bDisplayRoomName and bDisplayCCDetails are written as the negation of
        /// their "do not display" fields.
        /// </summary>
        public void Xml(ref System.Xml.XmlDocument xmlDoc, ref System.Xml.XmlElement RootNode, short iLang, short iItemBranchId)
        {
            //
            //DIV
            //
            System.Xml.XmlElement Child = xmlDoc.CreateElement("iLang");
            System.Xml.XmlText xmlText = xmlDoc.CreateTextNode(iLang.ToString());
            Child.AppendChild(xmlText);
            RootNode.AppendChild(Child);
            //
            Child = xmlDoc.CreateElement("bHeadOffice");
            // Written as "0" when Item is its own parent and "1" otherwise.
            xmlText = xmlDoc.CreateTextNode(Item.iParentItemId == Item.iItemId ? "0" : "1");
            Child.AppendChild(xmlText);
            RootNode.AppendChild(Child);
            //
            //DIV
            //
            Child = xmlDoc.CreateElement("bItemLogo");
            xmlText = xmlDoc.CreateTextNode(bItemLogo ? "1" : "0");
            Child.AppendChild(xmlText);
            RootNode.AppendChild(Child);
            //
            //DIV
            // 
            Child = xmlDoc.CreateElement("sLogoLocation");
            xmlText = xmlDoc.CreateTextNode(sLogoLocation);
            Child.AppendChild(xmlText);
            RootNode.AppendChild(Child);
            //
            //DIV
            //
            Child = xmlDoc.CreateElement("sLogoPath");
            // Holds either a local file path or an image URL, depending on how Fill resolved the
            // logo, and is empty when no logo was found.
            xmlText = xmlDoc.CreateTextNode(sLogoPath);
            Child.AppendChild(xmlText);
            RootNode.AppendChild(Child);
            //
            Child = xmlDoc.CreateElement("iLogoWidth");
            xmlText = xmlDoc.CreateTextNode(iLogoWidth.ToString());
            Child.AppendChild(xmlText);
            RootNode.AppendChild(Child);
            //
            //DIV
            //
            Child = xmlDoc.CreateElement("bDisplayRoomName");
            xmlText = xmlDoc.CreateTextNode(bDoNotDisplayRoomsName ? "0" : "1");
            Child.AppendChild(xmlText);
            RootNode.AppendChild(Child);
            //
            //DIV
            //
            Child = xmlDoc.CreateElement("bDoNotDisplaySigniture");
            // The double negation writes "1" exactly when the field is true.
            xmlText = xmlDoc.CreateTextNode(!bDoNotDisplaySigniture ? "0" : "1");
            Child.AppendChild(xmlText);
            RootNode.AppendChild(Child);
            //
            Child = xmlDoc.CreateElement("bDisplayCCDetails");
            xmlText = xmlDoc.CreateTextNode(bNotDisplayCCDetails ? "0" : "1");
            Child.AppendChild(xmlText);
            RootNode.AppendChild(Child);
            //
            //DIV
            //
            Child = xmlDoc.CreateElement("bEventsNConferences");
            xmlText = xmlDoc.CreateTextNode(bEventsNConferences ? "1" : "0");
            Child.AppendChild(xmlText);
            RootNode.AppendChild(Child);

            Child = xmlDoc.CreateElement("bDoNotDisplaySIName");
            xmlText = xmlDoc.CreateTextNode(bDoNotDisplaySIName ? "1" : "0");
            Child.AppendChild(xmlText);
            RootNode.AppendChild(Child);

            Child = xmlDoc.CreateElement("bDisplay_BoardBase");
            xmlText = xmlDoc.CreateTextNode(bDisplay_BoardBase ? "1" : "0");
            Child.AppendChild(xmlText);
            RootNode.AppendChild(Child);

            Child = xmlDoc.CreateElement("sdtNow");
            // The date and the time come from two separate Now() calls, joined by a space.
            xmlText = xmlDoc.CreateTextNode(EldeTro.dt.Now().ToShortDateString() + " " + EldeTro.dt.Now().ToShortTimeString());
            Child.AppendChild(xmlText);
            RootNode.AppendChild(Child); 

            Child = xmlDoc.CreateElement("bNoTotals_Quotation");
            xmlText = xmlDoc.CreateTextNode(bNoTotals_Quotation ? "1" : "0");
            Child.AppendChild(xmlText);
            RootNode.AppendChild(Child);

            Child = xmlDoc.CreateElement("bPropertyManagement");
            xmlText = xmlDoc.CreateTextNode(bPropertyManagement ? "1" : "0");
            Child.AppendChild(xmlText);
            RootNode.AppendChild(Child);

            try
            {
                // The header elements are appended after all the settings above. A failure while
                // loading or serializing them is swallowed, so the elements already written stay
                // in the node.
                CItemResFormHeader Header = new CItemResFormHeader(_DBInterface);
                Header.LoadFromDB(Item.iItemId, iLang, iItemBranchId);
                Header.sXml(ref xmlDoc, ref RootNode);
            }
            catch
            { }

        }
        //*******************************************************************************************
        // Output Params
        //*******************************************************************************************
        //
        //DIV
        //
        public bool bMnthlyPay_CoordinatePayments = true;
        /// <summary>
        /// Use this to display the regular / personal Logo
        /// </summary>
        public string sLogoPath = "";
        public bool bRecycleRes;
        /// <summary>
        /// If true show a box for the sign and name ...
        /// </summary>
        public bool bExtendedSignature;
        /// <summary>
        /// Sales segment id for the extended signature
        /// </summary>
        public int iExtendedSignature_BySalesSegment;
        /// <summary>
        /// If true do not display the credit card details
        /// </summary>
        public bool bNotDisplayCCDetails;
        /// <summary>
        /// If true the item works with events and conferences
        /// </summary>
        public bool bEventsNConferences;
        /// <summary>
        /// If true disable display of room name in line
        /// </summary>
        public bool bDoNotDisplayRoomsName;
        /// <summary>
        /// If true disable the display of night count
        /// </summary>
        public bool bDonNotDisplayNightCount;
        /// <summary>
        /// If true disable the display of signature
        /// </summary>
        public bool bDoNotDisplaySigniture;
        /// <summary>
        /// If true disable the display of the SI name
        /// </summary>
        public bool bDoNotDisplaySIName;
        /// <summary>
        /// Header background and font colors
        /// </summary>
        public string sHeader_BK = "";
        /// <summary>
        /// Both colors stay empty unless the header color parameter exists and is non-empty.
        /// </summary>
        public string sHeader_FC = "";
        /// <summary>
        /// Logo width
        /// </summary>
        public int iLogoWidth = 100;
        /// <summary>
        /// If true no totals to quotation
        /// </summary>
        public bool bNoTotals_Quotation;
        /// <summary>
        /// Set by Fill using the item id from WhoAmI and not written out by Xml.
        /// </summary>
        public bool bGroupResForm_HideLinePrice;
        public bool bPropertyManagement;
        public bool bDisplay_BoardBase;
        /// <summary>
        /// Stays 0 when the parameter is missing or not numeric.
        /// </summary>
        public int iRefConf_ShowLineDiscount;

        /// <summary>
        /// Changes only when the parameter parses as a boolean; otherwise it keeps false.
        /// </summary>
        public Boolean bResForm_Display_CouponName;
        public Boolean bShow_TherapistGender;

        public string sAltReservationForm_0 = "";
        public string sAltReservationForm_1 = "";

        public bool b;
        /// <summary>
        /// 5 - Center, 9 - Left, 1 - other
        /// </summary>
        public string sLogoLocation;
        /// <summary>
        /// Holds the ids that Xml compares for bHeadOffice and passes to the header loader.
        /// </summary>
        private EldeTro.CWhoAmI Item;
        /// <summary>
        /// false - no logo
        /// </summary>
        public bool bItemLogo = false;
        //
        //1 - Show shart
        //2 - always show
        //
        public Int32 iShowCheckInOutTime_1YesWhenDifffromDefault_2YesAllways = 0;

        /// <summary>
        /// Set at the start of Fill and reused by Xml to build the header.
        /// </summary>
        private EldeTro.BCDBInterface _DBInterface;

    }
}
