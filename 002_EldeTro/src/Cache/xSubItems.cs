/*
 * A concrete sub-item record with an empty constructor, a copy constructor, and a Fill that loads
 * twenty-three fields from a DataRow. NULL columns become false, 0 or an empty string, and iItemId
 * must be present. iFlag is read inside its own try, so a row without that column still loads.
 * Fill never assigns zalmetia.
 */
using RalteRia.Data;
using RalteRia.Data.Cache;
using System;
using System.Data;

namespace EldeTro.Cache
{
    public class xSubItems : bxSubItems
    {
        public xSubItems() { }
        /// <summary>
        /// Copies every field except zalmetia; a copy always has zalmetia left at 0.
        /// </summary>
        public xSubItems(bxSubItems ToCopy)
        {
            bAllowOverBooking = ToCopy.bAllowOverBooking;
            bDorm = ToCopy.bDorm;
            bExcStat = ToCopy.bExcStat;
            bHide = ToCopy.bHide;
            bMngByBed = ToCopy.bMngByBed;
            cPropertyOwnerPercent = ToCopy.cPropertyOwnerPercent;
            iItemBranchId = ToCopy.iItemBranchId;
            iItemId = ToCopy.iItemId;
            iMaxAdults = ToCopy.iMaxAdults;
            iMaxChilds = ToCopy.iMaxChilds;
            iMaxInfants = ToCopy.iMaxInfants;
            iMaxPersons = ToCopy.iMaxPersons;
            iQty = ToCopy.iQty;
            iResFormDefaultAdults = ToCopy.iResFormDefaultAdults;
            iSIPriceMirror = ToCopy.iSIPriceMirror;
            iSort = ToCopy.iSort;
            iStandardPersons = ToCopy.iStandardPersons;
            iSubItemId = ToCopy.iSubItemId;
            sColor = ToCopy.sColor;
            sName = ToCopy.sName;
            sName_1 = ToCopy.sName_1;
            sResFormName = ToCopy.sResFormName;
            iFlag = ToCopy.iFlag;
        }

        /// <summary>
        /// Fill does not assign it, so it keeps whatever value it had before Fill ran.
        /// </summary>
        public int zalmetia { get; set; }

        public override void Fill(DataRow dr)
        {
            try
            {   if (dr != null)
                {
                    this.bAllowOverBooking = !dr.IsNull("bAllowOverBooking") && (Convert.ToBoolean(dr["bAllowOverBooking"]) == true);
                    this.bDorm = !dr.IsNull("bDorm") && (Convert.ToBoolean(dr["bDorm"]) == true);
                    this.bExcStat = !dr.IsNull("bExcStat") && (Convert.ToBoolean(dr["bExcStat"]) == true);
                    this.bHide = !dr.IsNull("bHide") && (Convert.ToBoolean(dr["bHide"]) == true);
                    this.bMngByBed = !dr.IsNull("bMngByBed") && (Convert.ToBoolean(dr["bMngByBed"]) == true);
                    this.cPropertyOwnerPercent = (dr.IsNull("cPropertyOwnerPercent") ? 0 : Convert.ToDecimal(dr["cPropertyOwnerPercent"]));
                    // A required column: DBNull throws, and a value outside -32768 to 32767 throws
                    // OverflowException.
                    this.iItemId = Convert.ToInt16(dr["iItemId"]);
                    this.iItemBranchId = (dr.IsNull("iItemBranchId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iItemBranchId"]));
                    this.iMaxAdults = (dr.IsNull("iMaxAdults") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iMaxAdults"]));
                    this.iMaxChilds = (dr.IsNull("iMaxChilds") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iMaxChilds"]));
                    this.iQty = (dr.IsNull("iQty")?Convert.ToInt16(0): Convert.ToInt16(dr["iQty"]));
                    this.iMaxInfants = (dr.IsNull("iMaxInfants") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iMaxInfants"]));
                    this.iMaxPersons = (dr.IsNull("iMaxPersons") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iMaxPersons"]));
                    this.iResFormDefaultAdults = (dr.IsNull("iResFormDefaultAdults") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iResFormDefaultAdults"]));
                    this.iSIPriceMirror = (dr.IsNull("iSIPriceMirror") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSIPriceMirror"]));
                    this.iSort = (dr.IsNull("iSort") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSort"]));
                    this.iStandardPersons = (dr.IsNull("iStandardPersons") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iStandardPersons"]));
                    // Read as Int16, so a sub-item id above 32767 throws OverflowException here.
                    this.iSubItemId = (dr.IsNull("iSubItemId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSubItemId"]));
                    this.sColor = dr.IsNull("sColor") ? "" : dr["sColor"].ToString();
                    this.sName = dr.IsNull("sName") ? "" : dr["sName"].ToString();
                    this.sName_1 = dr.IsNull("sName_1") ? "" : dr["sName_1"].ToString();
                    this.sResFormName = dr.IsNull("sResFormName") ? "" : dr["sResFormName"].ToString();
                    // Any failure reading iFlag, including a table that lacks the column, is
                    // swallowed and leaves iFlag as it was, while the fields above stay loaded.
                    try { this.iFlag = (dr.IsNull("iFlag") ? Convert.ToInt32(0) : Convert.ToInt32(dr["iFlag"])); } catch { }
                }
            }
            catch (Exception ex)
            {
                // Fields assigned before a failing column keep their new values, and the exception
                // then reaches the caller.
                throw ex;
            }
        }
    }
}
