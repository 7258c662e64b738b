/*
 * Declares the fields of one department record for an item: ids, flags, sort order and text
 * fields. Loading them from a DataRow is left to each subclass's Fill.
 */
using RalteRia.Data;
using RalteRia.Data.Cache;
using System;
using System.Data;

namespace EldeTro.Cache
{
    public abstract class bxExtrasDepartments
    {
        public Int16 iItemId;
        public Int16 iDeptId;
        public string sDesc;
        public Int16 iParentDeptId;
        public bool bActive;
        public Int16 iBonType;
        public Int16 iFireType;
        public Int32 iFlag;
        public string sColor;
        public string sDesc_1;
        public Int16 iSort;
        public string sDeptDesc;
        public string sDeptDesc_1;
        public string sPic;
        public abstract void Fill(DataRow dr);
    }
}
