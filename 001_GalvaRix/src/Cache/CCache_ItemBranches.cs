/*
 * Adapts the BCCache_ItemBranches base to item branches by creating blank lines, loading DataSets
 * through _DBInterface, mapping row columns onto a line and copying lines for callers.
 */
using System;
using System.Collections.Generic;
using EldeTro;
using EldeTro.Cache;
using System.Data;

namespace GalvaRix.Cache
{
    public class CCache_ItemBranches : BCCache_ItemBranches
    {
        BCDBInterface _DBInterface;

        public CCache_ItemBranches(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
            
        }


        public override bxItemBranchx NewLine(short iItemId, short iPK)
        {
            bxItemBranchx _new = new xItemBranchx();
            _new.iItemId = iItemId;
            // In an unchecked context the cast keeps only the low eight bits of iPK, so values
            // above 255 wrap around.
            _new.iItemBranchId = (byte)iPK;
            return _new;
        }
        protected override DataSet _ds(short iItemId) { return _DBInterface.dsItemBranches(iItemId,0); }
        protected override DataSet _ds(short iItemId, short PK) { return _DBInterface.dsItemBranches(iItemId, PK); }
        protected override DataSet _dsFirstTime(short iItemId) { return _ds(iItemId); }//This will fill the keys list
        
        protected override void Clean(ref  bxItemBranchx L, DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    // The columns are read by name. iItemId, iItemBranchId and iFlag must not be
                    // null, because Convert throws on DBNull and Clean passes that exception on.
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);
                    L.iItemBranchId = Convert.ToByte(dr["iItemBranchId"]);
                    // sName is not tested for DBNull, and a null value becomes an empty string
                    // through ToString.
                    L.sName = dr["sName"].ToString();
                    // The optional text columns become string.Empty when null, so a filled line
                    // never holds null text from the row.
                    L.sCityName = (dr.IsNull("sCityName")) ? string.Empty : dr["sCityName"].ToString();
                    L.sTel1 = (dr.IsNull("sTel1")) ? string.Empty : dr["sTel1"].ToString();
                    L.sTel2 = (dr.IsNull("sTel2")) ? string.Empty : dr["sTel2"].ToString();
                    L.sFax = (dr.IsNull("sFax")) ? string.Empty : dr["sFax"].ToString();
                    L.iFlag = Convert.ToInt32(dr["iFlag"]);
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        protected override bxItemBranchx Copy(  bxItemBranchx ToCopy)
        {
            return new xItemBranchx(ToCopy);
        }
        /// <summary>
        /// Builds a new list of new xItemBranchx objects, one per input line and in the same order.
        /// </summary>
        protected override List<bxItemBranchx> Copy(List<bxItemBranchx> lstToCopy)
        {
            List<bxItemBranchx> lstReturn = new List<bxItemBranchx>();
            foreach (bxItemBranchx L in lstToCopy)
            {
                lstReturn.Add((bxItemBranchx)new xItemBranchx(L));
            }

            return lstReturn;
        }
    }//class CCache_ItemBranches 
}
