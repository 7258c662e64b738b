/*
 * Loads reservation-terms settings for an item from the "ResTerms" data set into a list of typed
 * setting objects and answers queries over that list. Fill clears the list and builds one subclass
 * per row from ieLineType. It copies the common columns, then sets type-specific values from
 * sValue_0 or sValue_1; image and file paths are replaced by a per-line item parameter when one is
 * set. GetAllValues matches only item, branch, language and line type. GetValues also applies
 * branch fallback flags, order-type, sales-segment and custom-field bitmasks, and room and
 * department restrictions. Both return new sorted lists over the shared public list.
 */
using System;
using System.Collections.Generic;
using RalteRia.Data;
using EldeTro;
using System.Data;

namespace GalvaRix
{
    public class CResTerms
    {
        private EldeTro.BCDBInterface _DBInterface;

        public List<EldeTro.BCResTermsSetting> _lst = new List<EldeTro.BCResTermsSetting>();

        public CResTerms(EldeTro.BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// Loads every line type: no filter is passed to dsSwitch, and the TermText argument plays
        /// no part in filtering.
        /// </summary>
        public void Fill(short iItemId)
        {
            Fill(iItemId, false, EldeTro.eResTermsSettings_LineType_t.TermText);
        }
        /// <summary>
        /// Loads only rows whose ieLineType equals eLineType, passing the column name and its
        /// integer value as the filter pair.
        /// </summary>
        public void Fill(short iItemId, EldeTro.eResTermsSettings_LineType_t eLineType)
        {
            Fill(iItemId, true, eLineType);
        }
        private void Fill(short iItemId, bool bSpecificLineType, EldeTro.eResTermsSettings_LineType_t eLineType)
        {
            // Clearing first means each Fill replaces the list instead of adding to it.
            _lst.Clear();
            DataSet ds = _DBInterface.dsSwitch(iItemId, "ResTerms", (bSpecificLineType) ? new string[] { "ieLineType", ((int)eLineType).ToString() } : null);

            
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DataRow dr = ds.Tables[0].Rows[i];
                BCResTermsSetting Item;
                // Line type values without a case here, TermText among them, become
                // CResTermsSetting_ResTermText, which the default case further down fills with a
                // header and body.
                switch ((EldeTro.eResTermsSettings_LineType_t)Convert.ToInt32(dr["ieLineType"]))
                {
                    case eResTermsSettings_LineType_t.AttachFiles:
                        Item = new CResTermsSetting_AttachFile();
                        break;
                    case eResTermsSettings_LineType_t.ImgLink:
                        Item = new CResTermsSetting_ImgLink();
                        break;
                    case eResTermsSettings_LineType_t.BottomPicture:
                        Item = new CResTermsSetting_BottomPicture();
                        break;
                    case eResTermsSettings_LineType_t.BottomText:
                        Item = new CResTermsSetting_BottomText();
                        break;
                    case eResTermsSettings_LineType_t.DisplayCityName:
                        Item = new CResTermsSetting_DisplayCityName();
                        break;
                    case eResTermsSettings_LineType_t.DisplayName: //CResTermsSetting_DisplayName
                        Item = new CResTermsSetting_DisplayName();
                        break;
                    case eResTermsSettings_LineType_t.HeaderPicture:
                        Item = new CResTermsSetting_HeaderPicture();
                        break;
                    case eResTermsSettings_LineType_t.WebSiteAddress:
                        Item = new CResTermsSetting_WebSiteAddress();
                        break;
                    case eResTermsSettings_LineType_t.SMS:
                        Item = new CResTermsSetting_SMS();
                        break;
                    case eResTermsSettings_LineType_t.Logo:
                        Item = new CResTermsSetting_Logo();
                        break;
                    case eResTermsSettings_LineType_t.Survey:
                        Item = new CResTermsSetting_Survey();
                        break;
                    default:
                        Item = new CResTermsSetting_ResTermText();
                        break;
                }
                Item.bActive = Convert.ToBoolean(dr["bActive"]);
                Item.iFlag_eOrderLineType = Convert.ToInt32(dr["iFlag_eOrderLineType"]);
                Item.iFlag_eOrderType2 = Convert.ToInt32(dr["iFlag_eOrderType2"]);
                Item.iItemBranchId = Convert.ToInt16(dr["iItemBranchId"]);
                Item.iItemId = Convert.ToInt16(dr["iItemId"]);
                Item.iLang = Convert.ToInt16(dr["iLang"]);
                Item.iLineId = Convert.ToInt32(dr["iLineId"]);
                Item.iSalesSegment = Convert.ToInt32(dr["iSalesSegment"]);
                Item.iSelfCustField_0 = Convert.ToInt32(dr["iSelfCustField_0"]);
                Item.iSort = Convert.ToInt16(dr["iSort"]);
                Item.lstSIs = dr["lstSIs"].ToString();
                // lstDepts is read inside a try, so a row without that column still loads, with
                // lstDepts left unset by this row.
                try
                {
                    Item.lstDepts = dr["lstDepts"].ToString();
                }
                catch
                {
                }
               
                string sRes = "";
                switch ((EldeTro.eResTermsSettings_LineType_t)Convert.ToInt32(dr["ieLineType"]))
                {
                    case eResTermsSettings_LineType_t.AttachFiles:
                        ((CResTermsSetting_AttachFile)Item).sPath = dr["sValue_0"].ToString();
                        // An item parameter named ResTerm_LocalValue_ plus the line id replaces
                        // the path from the row when it is non-empty. The same override is applied
                        // to BottomPicture, HeaderPicture and Logo.
                        sRes = _DBInterface.GetParam(Item.iItemId, "ResTerm_LocalValue_" + Item.iLineId.ToString());
                        if (sRes != null && sRes.Length > 0)
                        {
                            ((CResTermsSetting_AttachFile)Item).sPath = sRes;
                        }
                        break;
                    case eResTermsSettings_LineType_t.BottomPicture:
                        ((CResTermsSetting_BottomPicture)Item).sPath = dr["sValue_0"].ToString();
                        sRes = _DBInterface.GetParam(Item.iItemId, "ResTerm_LocalValue_" + Item.iLineId.ToString());
                        if (sRes != null && sRes.Length > 0)
                        {
                            ((CResTermsSetting_BottomPicture)Item).sPath = sRes;
                        }
                        break;
                    case eResTermsSettings_LineType_t.BottomText:
                        ((CResTermsSetting_BottomText)Item).sValue = dr["sValue_0"].ToString();
                        break;
                    case eResTermsSettings_LineType_t.DisplayCityName:
                        ((CResTermsSetting_DisplayCityName)Item).sValue = dr["sValue_0"].ToString();
                        break;
                    case eResTermsSettings_LineType_t.DisplayName:   //CResTermsSetting_DisplayName
                        ((CResTermsSetting_DisplayName)Item).sValue = dr["sValue_0"].ToString();
                        break;
                    case eResTermsSettings_LineType_t.HeaderPicture:
                        ((CResTermsSetting_HeaderPicture)Item).sPath = dr["sValue_0"].ToString();
                        sRes = _DBInterface.GetParam(Item.iItemId, "ResTerm_LocalValue_" + Item.iLineId.ToString());
                        if (sRes != null && sRes.Length > 0)
                        {
                            ((CResTermsSetting_HeaderPicture)Item).sPath = sRes;
                        }
                        break;
                    case eResTermsSettings_LineType_t.WebSiteAddress:
                        ((CResTermsSetting_WebSiteAddress)Item).sValue = dr["sValue_0"].ToString();
                        break;
                    case eResTermsSettings_LineType_t.SMS:
                        ((CResTermsSetting_SMS)Item).sValue = dr["sValue_1"].ToString();
                        break;
                    case eResTermsSettings_LineType_t.Logo://CResTermsSetting_Logo
                        ((CResTermsSetting_Logo)Item).Fill(dr["sValue_0"].ToString(), dr["sValue_1"].ToString());
                        sRes = _DBInterface.GetParam(Item.iItemId, "ResTerm_LocalValue_" + Item.iLineId.ToString());
                        if (sRes != null && sRes.Length > 0)
                        {
                            ((CResTermsSetting_IMG)(CResTermsSetting_Logo)Item).LocalPath = sRes;
                        }
                        break;
                    case eResTermsSettings_LineType_t.ImgLink://CResTermsSetting_ImgLink
                        ((CResTermsSetting_ImgLink)Item).LnkUrl = dr["sValue_0"].ToString();
                        ((CResTermsSetting_ImgLink)Item).ImageUrl = dr["sValue_1"].ToString();
                        break;
                    case eResTermsSettings_LineType_t.Survey:
                        ((CResTermsSetting_Survey)Item).sValue = dr["sValue_0"].ToString();
                        break;


                    default:
                        ((CResTermsSetting_ResTermText)Item).sHeader = dr["sValue_0"].ToString();
                        ((CResTermsSetting_ResTermText)Item).sBody = dr["sValue_1"].ToString();
                        break;
                }
                // Freshly loaded settings are marked unchanged; SetAllNeedUpdate sets every one to
                // true.
                Item.bNeedUpdate = false;
                _lst.Add(Item);
            }
        }

       
      
        /// <summary>
        /// Appends without checking for an existing line with the same item and id; GetLine would
        /// then return the earlier one.
        /// </summary>
        public void Add(EldeTro.BCResTermsSetting ResTerm)
        {
            if (_lst == null)
                _lst = new List<EldeTro.BCResTermsSetting>();

            _lst.Add(ResTerm);

        }
        /// <summary>
        /// Returns the first setting with a matching item and line id. A line id of zero, or any
        /// negative one, never matches.
        /// </summary>
        public EldeTro.BCResTermsSetting GetLine(short iItemId, int iLineId)
        {
            if (iLineId == 0)
                return null;

            for(int i=0;i<_lst.Count;i++)
            {
                EldeTro.BCResTermsSetting LineInColl = _lst[i];
                if (LineInColl.iItemId == iItemId  && LineInColl.iLineId == iLineId && iLineId > 0)
                    return LineInColl;
            }
            
            return null;
        }

        /// <summary>
        /// Matches item, branch, language and line type exactly, with no flag filtering. The result
        /// is sorted with the default comparer of BCResTermsSetting.
        /// </summary>
        public List<EldeTro.BCResTermsSetting> GetAllValues(short iItemId,
                short iItemBranchId, short iLang, EldeTro.eResTermsSettings_LineType_t eLineType, int iItemBranch_Flag)
        {
            List<EldeTro.BCResTermsSetting> lstRes = new List<EldeTro.BCResTermsSetting>();
            for (int i = 0; i < _lst.Count; i++)
            {
                EldeTro.BCResTermsSetting LineInColl = _lst[i];
                {

                    if (LineInColl.iItemId == iItemId 
                        && LineInColl.iItemBranchId == iItemBranchId
                        && LineInColl.iLang == iLang
                        && LineInColl.eLineType == eLineType)
                        lstRes.Add(LineInColl);
                }
            }
            lstRes.Sort();
            return lstRes;

        }
        public List<EldeTro.BCResTermsSetting> GetValues(short iItemId,
            short iItemBranchId, short iParentItemId,
            short iLang, EldeTro.eResTermsSettings_LineType_t eLineType,
            int iItemBranch_Flag, EldeTro.eOrderLineType_t eOrderLineType,
             bool bResWithNoLina, bool bWithCoupon, bool bWithAgent, bool bResEngine,
            int iSalesSegment, int iSelfCustFld_0, List<int> lstSubItems, List<int> lstExtras)
        {
            // Some line types are looked up at branch 0 instead of the given branch when their bit
            // is set in iItemBranch_Flag: 2 for TermText, BottomText and Survey, 4 for Logo, 8 for
            // AttachFiles and ImgLink, and 16 for WebSiteAddress. Example: a flag of 6 makes Logo
            // search branch 0, while AttachFiles still searches the given branch.
            short LookForiItemBranchId = iItemBranchId;
            switch (eLineType)
            {
                case eResTermsSettings_LineType_t.TermText:
                case eResTermsSettings_LineType_t.BottomText:
                case eResTermsSettings_LineType_t.Survey:
                    if ((iItemBranch_Flag & 2) > 0)
                        LookForiItemBranchId = 0;
                    break;
                case eResTermsSettings_LineType_t.Logo:
                    if ((iItemBranch_Flag & 4) > 0)
                        LookForiItemBranchId = 0;
                    break;
                case eResTermsSettings_LineType_t.AttachFiles:
                case eResTermsSettings_LineType_t.ImgLink:
                    if ((iItemBranch_Flag & 8) > 0)
                        LookForiItemBranchId = 0;
                    break;
                case eResTermsSettings_LineType_t.WebSiteAddress:
                    if ((iItemBranch_Flag & 16) > 0)
                        LookForiItemBranchId = 0;
                    break;
                default:
                    LookForiItemBranchId = iItemBranchId;
                    break;
            }

            List<EldeTro.BCResTermsSetting> lstRes = new List<EldeTro.BCResTermsSetting>();
            for (int i = 0; i < _lst.Count; i++)
            {
                EldeTro.BCResTermsSetting LineInColl = _lst[i];
                {

                    // A line must match the item, the chosen branch, the language and the type
                    // exactly before any flag test runs.
                    if (LineInColl.iItemId == iItemId
                        && LineInColl.iItemBranchId == LookForiItemBranchId
                        && LineInColl.iLang == iLang
                        && LineInColl.eLineType == eLineType
                        )
                    {
                        bool bValid = true;

                        if (bValid)
                            bValid = LineInColl.iFlag_eOrderLineType == 0 || (LineInColl.iFlag_eOrderLineType & Convert.ToInt32(Math.Pow(2, (Int32)eOrderLineType))) > 0;

                        // iFlag_eOrderType2 works as pairs of bits: 4 or 2 for with or without
                        // bResWithNoLina, 8 or 16 for with or without a coupon, and 64 or 32 for
                        // with or without an agent. A zero flag passes every test, but a non-zero
                        // flag must carry the bit matching each of the three choices. Example:
                        // 2|16|32 = 50 passes a call with none of these set, while a flag of 2
                        // alone fails the coupon test because bit 16 is missing.
                        if (bResWithNoLina)
                        {
                            if (bValid)
                                bValid = LineInColl.iFlag_eOrderType2 == 0 || (LineInColl.iFlag_eOrderType2 & Convert.ToInt32(Math.Pow(2, 2))) > 0;
                        }
                        else
                        {
                            if (bValid)
                                bValid = LineInColl.iFlag_eOrderType2 == 0 || (LineInColl.iFlag_eOrderType2 & Convert.ToInt32(Math.Pow(2, 1))) > 0;
                        }

                        if (bWithCoupon)
                        {
                            if (bValid)
                                bValid = LineInColl.iFlag_eOrderType2 == 0 || (LineInColl.iFlag_eOrderType2 & Convert.ToInt32(Math.Pow(2, 3))) > 0;
                        }
                        else
                        {
                            if (bValid)
                                bValid = LineInColl.iFlag_eOrderType2 == 0 || (LineInColl.iFlag_eOrderType2 & Convert.ToInt32(Math.Pow(2, 4))) > 0;
                        }
                        if (bWithAgent)
                        {
                            if (bValid)
                                bValid = LineInColl.iFlag_eOrderType2 == 0 || (LineInColl.iFlag_eOrderType2 & Convert.ToInt32(Math.Pow(2, 6))) > 0;
                        }
                        else
                        {
                            if (bValid)
                                bValid = LineInColl.iFlag_eOrderType2 == 0 || (LineInColl.iFlag_eOrderType2 & Convert.ToInt32(Math.Pow(2, 5))) > 0;
                        }
                        // The res-engine test runs only when the line sets bit 128 or 256.
                        // bResEngine then requires 128, and its absence requires 256; a line with
                        // neither bit is shown in both cases.
                        if ((LineInColl.iFlag_eOrderType2 & Convert.ToInt32(Math.Pow(2, 7))) > 0 || (LineInColl.iFlag_eOrderType2 & Convert.ToInt32(Math.Pow(2, 8))) > 0)
                        {
                            if (bResEngine)
                            {
                                if (bValid)
                                    bValid = LineInColl.iFlag_eOrderType2 == 0 || (LineInColl.iFlag_eOrderType2 & Convert.ToInt32(Math.Pow(2, 7))) > 0;
                            }
                            else
                            {
                                if (bValid)
                                    bValid = LineInColl.iFlag_eOrderType2 == 0 || (LineInColl.iFlag_eOrderType2 & Convert.ToInt32(Math.Pow(2, 8))) > 0;
                            }
                        }

                        if (bValid)
                            bValid = LineInColl.iSalesSegment == 0 || (LineInColl.iSalesSegment & Convert.ToInt32(Math.Pow(2, iSalesSegment))) > 0;
                        if (bValid)
                            bValid = LineInColl.iSelfCustField_0 == 0 || (LineInColl.iSelfCustField_0 & Convert.ToInt32(Math.Pow(2, iSelfCustFld_0))) > 0;


                        // A room restriction is checked only when the caller passes rooms. The
                        // line passes if any room id appears wrapped as ";id;" in lstSIs, so
                        // lstSIs must carry ';' on both sides of every id; e.g. ";3;7;" matches
                        // room 7.
                        if (bValid && LineInColl.lstSIs.Length > 0 && lstSubItems != null && lstSubItems.Count > 0)
                        {
                            bValid = false;
                            for (int j = 0; !bValid && j < lstSubItems.Count; j++)
                            {
                                bValid = LineInColl.lstSIs.IndexOf(";" + lstSubItems[j].ToString() + ";") > -1;
                            }
                        }
                        // Unlike the room test, a department restriction rejects the line when no
                        // extras are passed. Otherwise the line passes if any extra's
                        // sub-department IsSonOf one of the listed departments, using the parent
                        // item's relations.
                        if (bValid && LineInColl.lstDepts.Length > 0)
                        {
                            bValid = false;
                            if (lstExtras != null && lstExtras.Count > 0)
                            {
                                CDeptsRelations DepR = new CDeptsRelations(_DBInterface, iParentItemId, (eLang_t)iLang);
                                string sDeptsCol = LineInColl.lstDepts;
                                // A leading ';' is dropped before splitting. Empty or non-numeric
                                // pieces, such as the one after a trailing ';', parse as 0 and are
                                // skipped.
                                if (sDeptsCol.Substring(0, 1) == ";")
                                    sDeptsCol = sDeptsCol.Substring(1);
                                string[] asDepts = sDeptsCol.Split(Convert.ToChar(";"));
                                for (int j = 0; !bValid && j < lstExtras.Count; j++)
                                {
                                    CExtra Extra = new CExtra(_DBInterface);
                                    // Each extra is loaded again for every line that reaches this
                                    // test, to read its iSubDeptId.
                                    Extra.Fill(iItemId, Convert.ToInt16(lstExtras[j]));
                                    for (int k = 0; !bValid && k < asDepts.Length; k++)
                                    {
                                        short iTestDept = 0;
                                        try
                                        {
                                            iTestDept = Convert.ToInt16(asDepts[k]);
                                        }
                                        catch
                                        {
                                        }
                                        if (iTestDept > 0 && DepR.IsSonOf(iTestDept,Extra.iSubDeptId))
                                        {
                                            bValid = true;
                                        }
                                    }
                                }
                            }
                        }

                        if (bValid)
                            lstRes.Add(LineInColl);
                    }
                }
            }

            // Sorting uses the default comparer of BCResTermsSetting, so the order depends on how
            // that type compares.
            lstRes.Sort();
            return lstRes;
        }
        /// <summary>
        /// Marks every loaded setting as needing an update; always returns true.
        /// </summary>
        public bool SetAllNeedUpdate()
        {
            bool bRes = true;
            foreach (BCResTermsSetting Rts in _lst)
            {
                
                Rts.bNeedUpdate = true;
            }
            return bRes;
        }





    }
}
