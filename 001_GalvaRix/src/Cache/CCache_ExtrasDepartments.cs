/*
 * Supplies the per-type pieces that the BCCache_ExtrasDepartments base works with: a blank line
 * for a key, the DataSets read through _DBInterface, filling a line from a row, and copies to hand
 * out in place of cached objects.
 */
using System;
using System.Collections.Generic;
using EldeTro;
using EldeTro.Cache;
using System.Data;

namespace GalvaRix.Cache
{
    public class CCache_ExtrasDepartments : BCCache_ExtrasDepartments
    {
        BCDBInterface _DBInterface;

        public CCache_ExtrasDepartments(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
            
        }


        public override bxExtrasDepartments NewLine(short iItemId, short iPK)
        {
            bxExtrasDepartments _new = new xExtrasDepartments();
            _new.iItemId = iItemId;
            // In an unchecked context the cast keeps only the low eight bits, so an iPK of 300
            // becomes department 44.
            _new.iDeptId = (byte)iPK;
            return _new;
        }
        /// <summary>
        /// The whole-item query passes 0 as the key, and _dsFirstTime below reuses this overload.
        /// </summary>
        protected override DataSet _ds(short iItemId) { return _DBInterface.dsExtrasDepartments(iItemId,0); }
        protected override DataSet _ds(short iItemId, short PK) { return _DBInterface.dsExtrasDepartments(iItemId, PK); }
        protected override DataSet _dsFirstTime(short iItemId) { return _ds(iItemId); }//This will fill the keys list
        
        protected override void Clean(ref bxExtrasDepartments L, DataRow dr)
        {
            try
            {
                // A null row leaves L untouched, for example still holding the ids that NewLine
                // set.
                if (dr != null)
                {
                    L.Fill(dr);
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        protected override bxExtrasDepartments Copy(  bxExtrasDepartments ToCopy)
        {
            return new xExtrasDepartments(ToCopy);
        }
        /// <summary>
        /// Each element becomes a new xExtrasDepartments built from the given one, so the returned
        /// list and its objects are separate instances from the input.
        /// </summary>
        protected override List<bxExtrasDepartments> Copy(List<bxExtrasDepartments> lstToCopy)
        {
            List<bxExtrasDepartments> lstReturn = new List<bxExtrasDepartments>();
            foreach (bxExtrasDepartments L in lstToCopy)
            {
                lstReturn.Add((bxExtrasDepartments)new xExtrasDepartments(L));
            }

            return lstReturn;
        }
    }//class CCache_ExtrasDepartments 
}
