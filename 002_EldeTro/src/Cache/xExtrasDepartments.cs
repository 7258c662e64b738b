/*
 * Loads one department record for the cache from a DataRow into fields declared on
 * bxExtrasDepartments, and can clone an existing instance field by field. The first seven columns
 * must exist. The later seven are optional and are each read inside their own try block.
 */
using System;
using System.Data;

namespace EldeTro.Cache
{
    public class xExtrasDepartments : bxExtrasDepartments
    {
        public xExtrasDepartments()
        {
        }

        /// <summary>
        /// Copies fourteen fields by assignment; the string fields share references, which is
        /// harmless because strings are immutable.
        /// </summary>
        public xExtrasDepartments(bxExtrasDepartments ToCopy)
        {
            this.bActive = ToCopy.bActive;
            this.iBonType = ToCopy.iBonType;
            this.iDeptId = ToCopy.iDeptId;
            this.iFireType = ToCopy.iFireType;
            this.iItemId = ToCopy.iItemId;
            this.iParentDeptId = ToCopy.iParentDeptId;
            this.sDesc = ToCopy.sDesc;
            this.iFlag = ToCopy.iFlag;
            this.sColor = ToCopy.sColor;
            this.sDesc_1 = ToCopy.sDesc_1;
            this.iSort = ToCopy.iSort;
            this.sDeptDesc = ToCopy.sDeptDesc;
            this.sDeptDesc_1 = ToCopy.sDeptDesc_1;
            this.sPic = ToCopy.sPic;
        }


        /// <summary>
        /// There is no null check, so a null row throws NullReferenceException at the first read,
        /// and a DBNull iItemId throws InvalidCastException.
        /// </summary>
        public override void Fill(DataRow dr)
        {
            this.iItemId = Convert.ToInt16(dr["iItemId"]);
            this.bActive = (dr.IsNull("bActive") == false) ? Convert.ToBoolean(dr["bActive"]) : false;
            this.sDesc = (dr.IsNull("sDesc") == true) ? string.Empty : Convert.ToString(dr["sDesc"]);
            this.iBonType = (dr.IsNull("iBonType") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iBonType"]);
            this.iDeptId = (dr.IsNull("iDeptId") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iDeptId"]);
            this.iFireType = (dr.IsNull("iFireType") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iFireType"]);
            this.iParentDeptId = (dr.IsNull("iParentDeptId") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iParentDeptId"]);
            // Each try from here on swallows any failure. A missing column or a bad value leaves
            // that field at its earlier value instead of stopping the load.
            try { this.iFlag = this.iFlag = (dr.IsNull("iFlag") == true) ? Convert.ToInt32(0) : Convert.ToInt32(dr["iFlag"]); } catch { }
            try { this.sColor = (dr.IsNull("sColor") == true) ? string.Empty : Convert.ToString(dr["sColor"]); } catch { }
            try { this.sDesc_1 = (dr.IsNull("sDesc_1") == true) ? string.Empty : Convert.ToString(dr["sDesc_1"]); } catch { }
            try { this.iSort = (dr.IsNull("iSort") == true) ? Convert.ToInt16(0) : Convert.ToInt16(dr["iSort"]); } catch { }
            try { this.sDeptDesc = (dr.IsNull("sDeptDesc") == true) ? string.Empty : Convert.ToString(dr["sDeptDesc"]); } catch { }
            try { this.sDeptDesc_1 = (dr.IsNull("sDeptDesc_1") == true) ? string.Empty : Convert.ToString(dr["sDeptDesc_1"]); } catch { }
            try { this.sPic = (dr.IsNull("sPic") == true) ? string.Empty : Convert.ToString(dr["sPic"]); } catch { }
        }
    }
}
