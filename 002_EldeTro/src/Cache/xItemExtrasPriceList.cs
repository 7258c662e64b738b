/*
 * Holds one cached row of the extras price list and fills it from a database row. Fill copies each
 * column that is present and not NULL. Any other field keeps whatever value it already has. The
 * copy constructor builds a cache entry from any base-class object by copying each field one by
 * one.
 */
using System;
using System.Data;

namespace EldeTro.Cache
{
    /// <summary>
    /// Cached extras price-list row. A column that is missing or NULL keeps the field's default.
    /// </summary>
    public class xItemExtrasPriceList : bxItemExtrasPriceList
    {
        /// <summary>
        /// Leaves every field at its base-class default; a caller then fills it with Fill.
        /// </summary>
        public xItemExtrasPriceList()
        {
        }
        /// <summary>
        /// Copies each field one by one, so a field added to the base class stays at its default
        /// here until a line is added for it. A null ToCopy throws.
        /// </summary>
        public xItemExtrasPriceList(bxItemExtrasPriceList ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iExtraId = ToCopy.iExtraId;
            sDesc = ToCopy.sDesc;
            iDebitType = ToCopy.iDebitType;
            cPrice = ToCopy.cPrice;
            cChildPrice = ToCopy.cChildPrice;
            iExtraType = ToCopy.iExtraType;
            bActive = ToCopy.bActive;
            bIsJoinActivity = ToCopy.bIsJoinActivity;
            cCost = ToCopy.cCost;
            bCostOnly = ToCopy.bCostOnly;
            cPropertyOwnerPercent = ToCopy.cPropertyOwnerPercent;
            iActivityDefaultDuiration = ToCopy.iActivityDefaultDuiration;
            bBon = ToCopy.bBon;
            bCPI = ToCopy.bCPI;
            bTuristNoVat = ToCopy.bTuristNoVat;
            iSubDeptId = ToCopy.iSubDeptId;
            sBarcode = ToCopy.sBarcode;
            iSort = ToCopy.iSort;
            sCookOptions = ToCopy.sCookOptions;
            bFixedMenu = ToCopy.bFixedMenu;
            bNoCommissionToClerk = ToCopy.bNoCommissionToClerk;
            bTiming = ToCopy.bTiming;
            iFlag = ToCopy.iFlag;
            iDefaultQty = ToCopy.iDefaultQty;
            iStock = ToCopy.iStock;
            iPack_ExtraId = ToCopy.iPack_ExtraId;
            iPack_Qty = ToCopy.iPack_Qty;
            cWeekendDiff = ToCopy.cWeekendDiff;
            sDesc_1 = ToCopy.sDesc_1;
            sPic = ToCopy.sPic;
            iSurveyId = ToCopy.iSurveyId;
            iMaxAge = ToCopy.iMaxAge;
        }

        /// <summary>
        /// Checking for the column first lets a query that selects only some columns still fill the
        /// object. Checking for NULL avoids converting a DBNull value.
        /// </summary>
        private static bool Has(DataRow dr, string sCol) { return dr.Table.Columns.Contains(sCol) && !dr.IsNull(sCol); }

        /// <summary>
        /// Fields whose column is absent are not reset. Calling Fill on an object that was already
        /// filled merges the new row into it, and values from the earlier fill survive.
        /// </summary>
        public override void Fill(DataRow dr)
        {
            // A null row leaves the object unchanged.
            if (dr == null) return;
            // The Convert calls throw on values they cannot convert. For example, an iItemId of
            // 40000 does not fit in a short and throws OverflowException.
            if (Has(dr, "iItemId")) iItemId = Convert.ToInt16(dr["iItemId"]);
            if (Has(dr, "iExtraId")) iExtraId = Convert.ToInt32(dr["iExtraId"]);
            if (Has(dr, "sDesc")) sDesc = dr["sDesc"].ToString();
            if (Has(dr, "iDebitType")) iDebitType = Convert.ToInt16(dr["iDebitType"]);
            if (Has(dr, "cPrice")) cPrice = Convert.ToDecimal(dr["cPrice"]);
            if (Has(dr, "cChildPrice")) cChildPrice = Convert.ToDecimal(dr["cChildPrice"]);
            if (Has(dr, "iExtraType")) iExtraType = Convert.ToInt16(dr["iExtraType"]);
            // Convert.ToBoolean turns a bit column into a bool directly, and any non-zero number
            // becomes true.
            if (Has(dr, "bActive")) bActive = Convert.ToBoolean(dr["bActive"]);
            if (Has(dr, "bIsJoinActivity")) bIsJoinActivity = Convert.ToBoolean(dr["bIsJoinActivity"]);
            if (Has(dr, "cCost")) cCost = Convert.ToDecimal(dr["cCost"]);
            if (Has(dr, "bCostOnly")) bCostOnly = Convert.ToBoolean(dr["bCostOnly"]);
            if (Has(dr, "cPropertyOwnerPercent")) cPropertyOwnerPercent = Convert.ToDecimal(dr["cPropertyOwnerPercent"]);
            if (Has(dr, "iActivityDefaultDuiration")) iActivityDefaultDuiration = Convert.ToInt16(dr["iActivityDefaultDuiration"]);
            if (Has(dr, "bBon")) bBon = Convert.ToBoolean(dr["bBon"]);
            if (Has(dr, "bCPI")) bCPI = Convert.ToBoolean(dr["bCPI"]);
            if (Has(dr, "bTuristNoVat")) bTuristNoVat = Convert.ToBoolean(dr["bTuristNoVat"]);
            if (Has(dr, "iSubDeptId")) iSubDeptId = Convert.ToInt16(dr["iSubDeptId"]);
            if (Has(dr, "sBarcode")) sBarcode = dr["sBarcode"].ToString();
            if (Has(dr, "iSort")) iSort = Convert.ToInt16(dr["iSort"]);
            if (Has(dr, "sCookOptions")) sCookOptions = dr["sCookOptions"].ToString();
            if (Has(dr, "bFixedMenu")) bFixedMenu = Convert.ToBoolean(dr["bFixedMenu"]);
            if (Has(dr, "bNoCommissionToClerk")) bNoCommissionToClerk = Convert.ToBoolean(dr["bNoCommissionToClerk"]);
            if (Has(dr, "bTiming")) bTiming = Convert.ToBoolean(dr["bTiming"]);
            // iFlag is converted to Int32, unlike the short-sized flag and count columns around
            // it.
            if (Has(dr, "iFlag")) iFlag = Convert.ToInt32(dr["iFlag"]);
            if (Has(dr, "iDefaultQty")) iDefaultQty = Convert.ToInt16(dr["iDefaultQty"]);
            if (Has(dr, "iStock")) iStock = Convert.ToInt16(dr["iStock"]);
            // The pack's extra id is converted to Int16, though iExtraId above is converted to
            // Int32.
            if (Has(dr, "iPack_ExtraId")) iPack_ExtraId = Convert.ToInt16(dr["iPack_ExtraId"]);
            if (Has(dr, "iPack_Qty")) iPack_Qty = Convert.ToInt16(dr["iPack_Qty"]);
            if (Has(dr, "cWeekendDiff")) cWeekendDiff = Convert.ToDecimal(dr["cWeekendDiff"]);
            if (Has(dr, "sDesc_1")) sDesc_1 = dr["sDesc_1"].ToString();
            if (Has(dr, "sPic")) sPic = dr["sPic"].ToString();
            if (Has(dr, "iSurveyId")) iSurveyId = Convert.ToInt16(dr["iSurveyId"]);
            // The last column read; columns in the row that are not named here are ignored.
            if (Has(dr, "iMaxAge")) iMaxAge = Convert.ToInt16(dr["iMaxAge"]);
        }
    }
}
