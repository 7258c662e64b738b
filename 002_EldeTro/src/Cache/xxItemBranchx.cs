using System;
using System.Data;

namespace EldeTro.Cache
{
    /// <summary>
    /// Base shape for a cached item branch (ItemBranches); the caches map the row themselves.
    /// </summary>
    public abstract class bxItemBranchx
    {
        public short iItemId;
        public byte iItemBranchId;
        public string sName;
        public string sCityName;
        public string sTel1;
        public string sTel2;
        public string sFax;
        public int iFlag;
    }
    /// <summary>
    /// Item branch; it copies every field.
    /// </summary>
    public class xItemBranchx : bxItemBranchx
    {
        public xItemBranchx()
        {
        }
        public xItemBranchx(bxItemBranchx ToCopy)
        {
            iItemId = ToCopy.iItemId;
            iItemBranchId = ToCopy.iItemBranchId;
            sName = ToCopy.sName;
            sCityName = ToCopy.sCityName;
            sTel1 = ToCopy.sTel1;
            sTel2 = ToCopy.sTel2;
            sFax = ToCopy.sFax;
            iFlag = ToCopy.iFlag;
        }
    }
}
