/*
 * Loads one item's reservation confirmation display settings from the parameter store through
 * CMdb, and then writes them as child elements of an XML reservation form. Fill must run before
 * Xml, because Xml reads the CItem and CMdb that Fill keeps in private fields. Fill holds the
 * database connection open across its many GetParam calls and releases it in a finally block.
 * CDayHourOcc is a separate holder of two integer counters and a fixed 48-slot integer array that
 * can be zeroed for reuse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EZMisc;
using EZdb;
using System.IO;
using System.Xml;

namespace GarbeZa
{
    /// <summary>
    /// Each field keeps its initializer value whenever Fill cannot read or convert the matching
    /// parameter, so the defaults here are what the form shows for an unconfigured item.
    /// </summary>
    public class ResConfirmationParams
    {
        public bool bRecycleRes = false;
        public bool bMnthlyPay_CoordinatePayments = true; // set to false when we don't want to show "Other Payment Option - pay monthly"
        public bool bExtendedSignature = false;
        public bool bNotDisplayCCDetails = false;
        public bool bEventsNConferences = false;
        public bool bDoNotDisplayRoomsName = false;
        public bool bDonNotDisplayNightCount = false;
        public bool bDoNotDisplaySigniture = false;
        public bool bDoNotDisplaySIName = false;
        public bool bNoTotals_Quotation = false;
        public bool bGroupResForm_HideLinePrice = false;
        public bool bPropertyManagement = false;
        public bool bDisplay_BoardBase = false;
        public bool bResForm_Display_CouponName = false;
        public bool bItemLogo = false;
        public bool b = false;

        /// <summary>
        /// Fill sets this to "5", "9" or "1" from the logo style. It stays null when no logo
        /// setting is found, and Xml writes it as it is.
        /// </summary>
        public string sLogoLocation;
        public int iRefConf_ShowLineDiscount = 0;
        public int iExtendedSignature_BySalesSegment = 0;
        /// <summary>
        /// Fill resets this to 0 when the parameter is missing or is not a whole number.
        /// </summary>
        public int iShowCheckInOutTime_1YesWhenDifffromDefault_2YesAllways = 0; // 0-NO, 1-YesWhenDifffromDefault, 2-YesAllways

        /// <summary>
        /// Kept at 100 when there is no logo setting or its width cannot be converted to an
        /// integer.
        /// </summary>
        public int iLogoWidth = 100;
        /// <summary>
        /// Fill turns a null parameter into an empty string, so both alternate form names are never
        /// null after a Fill that gets this far.
        /// </summary>
        public string sAltReservationForm_0 = "";
        public string sAltReservationForm_1 = "";

        /// <summary>
        /// Item, _Token and _mdb are set by Fill and read later by Xml, which is why Fill has to
        /// come first.
        /// </summary>
        private CItem Item;
        private CInfoToken _Token;
        private CMdb _mdb;

        /// <summary>
        /// Returns true unless an exception escapes a step with no local catch, such as the branch
        /// flag query, the extended signature or card detail reads, or the logo settings lookup.
        /// Most single reads have their own empty catch, so a failure there just leaves that
        /// field's default. A boolean parameter counts as set only when its stored string equals
        /// "True" (bool.ToString()), so null or any other text gives false. The monthly payment
        /// flag works differently: it turns off only when its parameter is exactly "0", and its
        /// name never gets an item suffix.
        /// </summary>
        public bool Fill(CInfoToken a_Token, CMdb a_mdb, short iItemId, short iItemBranchId, ref CItem a_Item)
        {
            Item = a_Item;
            _Token = a_Token;
            _mdb = a_mdb;
            string sParamName;
            int iItemBranchFlag = 0;
            bool bFilled = true;

            try
            {
                // One connection serves all the lookups below. The finally block turns this off
                // again even when Fill fails.
                _mdb.bKeepConnOpen = true;

                // The branch flag is only queried for a positive branch id. Otherwise it stays 0,
                // and that value is what the logo lookup receives.
                if (iItemBranchId > 0)
                {
                    iItemBranchFlag = _mdb.ExecuteIntScalar("select iFlag from ItemBranches where iItemId = " +
                        Item.iItemId + " and iItemBranchId = " + iItemBranchId);

                    string sItemBranchPrefix = "";
                    // For example, branch 3 with a flag of 0 (bit 4 clear) gives the prefix
                    // "BR.3_".
                    if ((iItemBranchFlag & 4) == 0)
                        sItemBranchPrefix = "BR." + iItemBranchId.ToString() + "_";
                }

                // Acts as a cache on the item: the four values are reloaded into the CItem only
                // when it is marked changed, and clearing the mark lets later calls reuse them.
                if (Item.bResParamsChanged == true)
                {
                    // A foreign item gets its own id appended to the name. For example, item 42
                    // reads "bResConf_DoNotDisplayRoomName42"; a non-foreign item reads the bare
                    // name.
                    sParamName = "bResConf_DoNotDisplayRoomName" + (Item.bForeignItem ? Item.iItemId.ToString() : "");
                    Item.bResConf_DoNotDisplayRoomName = _mdb.GetParam(iItemId, sParamName) == true.ToString();

                    sParamName = "bResConf_DoNotDisplaySigniture" + (Item.bForeignItem ? Item.iItemId.ToString() : "");
                    Item.bDoNotDisplaySigniture = _mdb.GetParam(iItemId, sParamName) == true.ToString();

                    sParamName = "bResConf_DoNotDisplaySIName" + (Item.bForeignItem ? Item.iItemId.ToString() : "");
                    Item.bDoNotDisplaySIName = _mdb.GetParam(iItemId, sParamName) == true.ToString();

                    sParamName = "sResConf_AlternateSIName" + (Item.bForeignItem ? Item.iItemId.ToString() : "");
                    Item.sResConf_AlternateSIName = _mdb.GetParam(iItemId, sParamName);

                    Item.bResParamsChanged = false;         // we have now the values
                }

                if (Item == null)
                {
                    sParamName = "bResConf_DoNotDisplayRoomName" + (Item.bForeignItem ? Item.iItemId.ToString() : "");
                    try
                    {
                        bDoNotDisplayRoomsName = _mdb.GetParam(Item.iItemId, sParamName) == true.ToString();
                    }
                    catch { }
                }
                else
                    bDoNotDisplayRoomsName = Item.bResConf_DoNotDisplayRoomName;

                if (Item == null)
                {
                    sParamName = "bResConf_DoNotDisplaySigniture" + (Item.bForeignItem ? Item.iItemId.ToString() : "");
                    try
                    {
                        bDoNotDisplaySigniture = _mdb.GetParam(Item.iItemId, sParamName) == true.ToString();
                    }
                    catch { }
                }
                else
                    bDoNotDisplaySigniture = Item.bDoNotDisplaySigniture;

                // The SI name and night count flags are read fresh on every call rather than taken
                // from the item's cached values. A failed read leaves them false.
                sParamName = "bResConf_DoNotDisplaySIName" + (Item.bForeignItem ? Item.iItemId.ToString() : "");
                try
                {
                    bDoNotDisplaySIName = _mdb.GetParam(Item.iItemId, sParamName) == true.ToString();
                }
                catch { }

                // bResConf_DoNotDisplayNightsCount
                sParamName = "bResConf_DoNotDisplayNightsCount" + (Item.bForeignItem ? Item.iItemId.ToString() : "");
                try
                {
                    bDonNotDisplayNightCount = _mdb.GetParam(Item.iItemId, sParamName) == true.ToString();
                }
                catch { }

                // MnthlyPay_CoordinatePayments
                if (_mdb.GetParam(iItemId, "MnthlyPay_CoordinatePayments") == "0")      // same for hotel or branch
                    bMnthlyPay_CoordinatePayments = false;

                // Not wrapped in its own try, so a failing read here ends Fill with false. Fields
                // already set by then keep their values.
                sParamName = "bResConf_ExtendedSignature" + (Item.bForeignItem ? Item.iItemId.ToString() : "");
                bExtendedSignature = _mdb.GetParam(iItemId, sParamName) == true.ToString();

                // Convert.ToInt32 gives 0 for a null string and throws for non-numeric text. That
                // exception is caught and also gives 0.
                sParamName = "iResComf_ExtSignature_iSalesSegment" + (Item.bForeignItem ? Item.iItemId.ToString() : "");
                try
                {
                    iExtendedSignature_BySalesSegment = Convert.ToInt32(_mdb.GetParam(iItemId, sParamName));
                }
                catch
                {
                    iExtendedSignature_BySalesSegment = 0;
                }
                
                sParamName = "bResConf_DoNotDisplayCCDetails" + (Item.bForeignItem ? Item.iItemId.ToString() : "");
                bNotDisplayCCDetails = _mdb.GetParam(iItemId, sParamName) == true.ToString();

                sParamName = "bEventsNConferences" + (Item.bForeignItem ? Item.iItemId.ToString() : "");
                bEventsNConferences = _mdb.GetParam(iItemId, sParamName) == true.ToString();

                string sLogoPath = "";
                if (Item == null)
                {
                    ArrayList lst = _mdb.FillLstItems(iItemId, false);
                    Item = (CItem)lst[0];
                }

                // Logo settings are loaded for the Logo line type and filtered by item, branch and
                // branch flag. Only the first matching entry is used.
                MyClasses.CResTermsSettings oResTermsSettings = new GarbeZa.MyClasses.CResTermsSettings(_Token, _mdb, null);
                oResTermsSettings.Fill(MyClasses.eResTermsSettings_LineType_t.Logo);
                List<GarbeZa.MyClasses.CResTermsSetting> lstResTermsSettings_Logo = new List<GarbeZa.MyClasses.CResTermsSetting>();
                lstResTermsSettings_Logo = oResTermsSettings.GetValues(iItemId,
                    iItemBranchId, 0, MyClasses.eResTermsSettings_LineType_t.Logo, iItemBranchFlag, eOrderLineType_t.none, false, false, false, 0, 0, new ArrayList());
                // BBlock maps to "5", FFloatOposite to "9" and any other style to "1". A bad cast
                // is swallowed, which leaves both the path and the location unset.
                if (lstResTermsSettings_Logo.Count > 0)
                {
                    try
                    {
                        sLogoPath = ((MyClasses.CResTermsSetting_Logo)lstResTermsSettings_Logo[0]).LocalPath;
                        if (((MyClasses.CResTermsSetting_Logo)lstResTermsSettings_Logo[0]).Style == MyClasses.eResTermsSettings_Style_t.BBlock)
                            sLogoLocation = "5";
                        else if (((MyClasses.CResTermsSetting_Logo)lstResTermsSettings_Logo[0]).Style == MyClasses.eResTermsSettings_Style_t.FFloatOposite)
                            sLogoLocation = "9";
                        else
                            sLogoLocation = "1";
                    }
                    catch { }

                    try
                    {
                        // If the width does not convert, iLogoWidth keeps its previous value.
                        iLogoWidth = Convert.ToInt32(((MyClasses.CResTermsSetting_Logo)lstResTermsSettings_Logo[0]).Width);
                    }
                    catch { }
                }

                // Normalizing null to an empty string lets the Length check below run without a
                // null dereference.
                if (sLogoPath == null)
                    sLogoPath = "";
                try
                {
                    if (sLogoPath.Length > 0)
                    {
                        // The logo counts as present only when the path is non-empty and the file
                        // exists on disk at the time of this call.
                        bItemLogo = System.IO.File.Exists(sLogoPath);
                    }
                }
                catch
                { }
                // The path is stored on the item even when the file is missing. Xml takes
                // sLogoPath from the item, not from a field of this class.
                Item.sLogoPath = sLogoPath;

                try
                {
                    // These three reads use the item's own id rather than the iItemId argument,
                    // and they get no foreign-item suffix.
                    bNoTotals_Quotation = _mdb.GetParam(Item.iItemId, "bNoTotals_Quotation") == true.ToString();
                }
                catch { }

                try
                {
                    bGroupResForm_HideLinePrice = _mdb.GetParam(Item.iItemId, "bGroupResForm_HideLinePrice") == true.ToString();
                }
                catch { }

                try
                {
                    bPropertyManagement = _mdb.GetParam(Item.iItemId, "bPropertyManagement") == true.ToString();
                }
                catch { }

                // Display board base
                try
                {
                    // Convert.ToBoolean accepts "True" or "False" in any case and gives false for
                    // null. Other text throws, which is caught and leaves false.
                    bDisplay_BoardBase = Convert.ToBoolean(_mdb.GetParam(iItemId, "bDisplay_BoardBase"));
                }
                catch { }

                // Display coupon name after offers
                try
                {
                    bResForm_Display_CouponName = Convert.ToBoolean(_mdb.GetParam(iItemId, "bResForm_Display_CouponName"));
                }
                catch { }
                
                // AltReservationForm_0 & 1
                sAltReservationForm_0 = _mdb.GetParam(Item.iItemId, "sAltReservationForm_0");
                // GetParam can return null, and it is stored as an empty string instead.
                if (sAltReservationForm_0 == null)
                    sAltReservationForm_0 = "";
                sAltReservationForm_1 = _mdb.GetParam(Item.iItemId, "sAltReservationForm_1");
                if (sAltReservationForm_1 == null)
                    sAltReservationForm_1 = "";

                // iRefConf_ShowCheckInOutTime
                try
                {
                    // Expected values are 0, 1 or 2, as the field comment says. Missing text
                    // converts to 0, and unparsable text is caught and set to 0.
                    iShowCheckInOutTime_1YesWhenDifffromDefault_2YesAllways = Convert.ToInt32(_mdb.GetParam(Item.iItemId, "iRefConf_ShowCheckInOutTime"));
                }
                catch
                {
                    iShowCheckInOutTime_1YesWhenDifffromDefault_2YesAllways = 0;
                }

                bFilled = true;
            }
            catch
            {
                // Any uncaught failure above lands here. Fields set before the failure are not
                // rolled back.
                bFilled = false;
            }
            finally{ _mdb.bKeepConnOpen = false;}
            return bFilled;
        }

        /// <summary>
        /// Appends one child element per setting to RootNode in a fixed order, mostly as "1" or "0"
        /// text. Some names are the opposite of the stored "do not" flags, so their values are
        /// inverted. The _Token parameter hides the field of the same name, and the header loader
        /// uses the _mdb kept by Fill.
        /// </summary>
        public void Xml(CInfoToken _Token, ref XmlDocument xmlDoc, ref XmlElement RootNode, short iLang, short iItemBranchId)
        {
            XmlElement _Node;
            XmlText NodeText;

            _Node = xmlDoc.CreateElement("iLang");
            NodeText = xmlDoc.CreateTextNode(iLang.ToString());
            _Node.AppendChild(NodeText);
            RootNode.AppendChild(_Node);

            _Node = xmlDoc.CreateElement("bHeadOffice");
            // Written as "0" when the item is its own parent and "1" otherwise. For example, item
            // 5 with parent 5 gives "0", and item 6 with parent 5 gives "1".
            NodeText = xmlDoc.CreateTextNode(Item.iParentItemId == Item.iItemId ? "0" : "1");
            _Node.AppendChild(NodeText);
            RootNode.AppendChild(_Node);

            _Node = xmlDoc.CreateElement("bItemLogo");
            NodeText = xmlDoc.CreateTextNode(bItemLogo ? "1" : "0");
            _Node.AppendChild(NodeText);
            RootNode.AppendChild(_Node);

            _Node = xmlDoc.CreateElement("sLogoLocation");
            NodeText = xmlDoc.CreateTextNode(sLogoLocation);
            _Node.AppendChild(NodeText);
            RootNode.AppendChild(_Node);

            _Node = xmlDoc.CreateElement("sLogoPath");
            NodeText = xmlDoc.CreateTextNode(Item.sLogoPath);
            _Node.AppendChild(NodeText);
            RootNode.AppendChild(_Node);

            _Node = xmlDoc.CreateElement("iLogoWidth");
            NodeText = xmlDoc.CreateTextNode(iLogoWidth.ToString());
            _Node.AppendChild(NodeText);
            RootNode.AppendChild(_Node);

            _Node = xmlDoc.CreateElement("bDisplayRoomName");
            // Inverted: a true "do not display" flag is written as "0" under the positive element
            // name.
            NodeText = xmlDoc.CreateTextNode(bDoNotDisplayRoomsName ? "0" : "1");
            _Node.AppendChild(NodeText);
            RootNode.AppendChild(_Node);

            _Node = xmlDoc.CreateElement("bDoNotDisplaySigniture");
            // Not inverted: the element keeps the "do not" sense of the flag.
            NodeText = xmlDoc.CreateTextNode(bDoNotDisplaySigniture == false ? "0" : "1");
            _Node.AppendChild(NodeText);
            RootNode.AppendChild(_Node);

            _Node = xmlDoc.CreateElement("bDisplayCCDetails");
            // Inverted in the same way as the room name element.
            NodeText = xmlDoc.CreateTextNode(bNotDisplayCCDetails ? "0" : "1");
            _Node.AppendChild(NodeText);
            RootNode.AppendChild(_Node);

            _Node = xmlDoc.CreateElement("bEventsNConferences");
            NodeText = xmlDoc.CreateTextNode(bEventsNConferences ? "1" : "0");
            _Node.AppendChild(NodeText);
            RootNode.AppendChild(_Node);

            _Node = xmlDoc.CreateElement("bDoNotDisplaySIName");
            NodeText = xmlDoc.CreateTextNode(bDoNotDisplaySIName ? "1" : "0");
            _Node.AppendChild(NodeText);
            RootNode.AppendChild(_Node);

            _Node = xmlDoc.CreateElement("bDisplay_BoardBase");
            NodeText = xmlDoc.CreateTextNode(bDisplay_BoardBase ? "1" : "0");
            _Node.AppendChild(NodeText);
            RootNode.AppendChild(_Node);

            _Node = xmlDoc.CreateElement("sdtNow");
            // The date and time are formatted separately with the current culture's short patterns
            // and joined by one space.
            NodeText = xmlDoc.CreateTextNode(dt.Now().ToShortDateString() + " " + dt.Now().ToShortTimeString());
            _Node.AppendChild(NodeText);
            RootNode.AppendChild(_Node);

            _Node = xmlDoc.CreateElement("bNoTotals_Quotation");
            NodeText = xmlDoc.CreateTextNode(bNoTotals_Quotation ? "1" : "0");
            _Node.AppendChild(NodeText);
            RootNode.AppendChild(_Node);

            _Node = xmlDoc.CreateElement("bPropertyManagement");
            NodeText = xmlDoc.CreateTextNode(bPropertyManagement ? "1" : "0");
            _Node.AppendChild(NodeText);
            RootNode.AppendChild(_Node);

            // Header elements from CItemResFormHeader are appended after the fixed ones. A failure
            // there is ignored, so the elements written so far stay and the header part may be
            // partial or missing.
            try
            {
                CItemResFormHeader _oItemResFormHeader = new CItemResFormHeader();
                _oItemResFormHeader.LoadFromDB(_Token, Item.iItemId, _mdb, iLang, iItemBranchId);
                _oItemResFormHeader.sXml(ref xmlDoc, ref RootNode);
            }
            catch
            {}

            
        }

    }

    /// <summary>
    /// Two integer counters and a 48-slot integer array, all zeroed by the constructor and by
    /// Clear.
    /// </summary>
    public class CDayHourOcc
    {
        public int iFullDayCount;
        public int iMaxOnHours; 
        public Array aHours;


        public CDayHourOcc()
        {
            // The array is created first because Clear walks its length. It is a plain Array of
            // Int32, so slots are read and written through GetValue and SetValue.
            aHours = Array.CreateInstance(typeof(System.Int32), 48);
            Clear();
        }

        /// <summary>
        /// Resets both counters and every slot to 0 but keeps the same 48-slot array, so an
        /// instance can be reused.
        /// </summary>
        public void Clear()
        {
            iFullDayCount = 0;
            iMaxOnHours = 0;
            for (int i = 0; i < aHours.Length; i++)
            {
                aHours.SetValue(0, i);
            }
        }
            
    }
}
