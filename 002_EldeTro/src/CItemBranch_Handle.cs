/*
 * Stores an item's branches in two collections: a dictionary for lookup by branch id, and an
 * ArrayList that keeps insertion order. A current position into that list is held in
 * iItemBranches_Index, and iItemBranchId converts that position back into a branch id.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace EldeTro
{
    public class CItemBranch_Handle
    {
        public void AddItemBranch(short iItemBranchId, string sDesc)
        {
            // The first addition seeds a placeholder with key 0 at position 0. For example, after
            // adding branches 7 and 9, iCount is 3 and index 2 gives 9.
            if (_lstItemBranches == null)
            {
                _lstItemBranches = new Dictionary<int, CKeyDesc>();
                _lstItemBranches_SortOrder = new ArrayList();
                CKeyDesc kd = new CKeyDesc();
                kd.iKey = 0;
                kd.sDesc = "- - - - -";
                _lstItemBranches.Add(0, kd);
                _lstItemBranches_SortOrder.Add(0);
            }
            CKeyDesc ckd = new CKeyDesc();
            ckd.iKey = iItemBranchId;
            ckd.sDesc = sDesc;
            // Duplicate ids are ignored and keep their first description. Adding id 0 never
            // replaces the placeholder.
            if (!_lstItemBranches.ContainsKey(iItemBranchId))
            {
                _lstItemBranches.Add(iItemBranchId, ckd);
                _lstItemBranches_SortOrder.Add(iItemBranchId);
            }

        }
        public int iCount
        {
            get
            {
                if (_lstItemBranches == null)
                {
                    return 0;
                }
                else
                {
                    return _lstItemBranches.Count;
                }

            }
        }
        public short iItemBranchId
        {
            get
            {
                // Before any branch is added, both the id and the description lookups return empty
                // results.
                if (_lstItemBranches == null)
                {
                    return 0;
                }
                try
                {
                    // An index outside the order list makes the ArrayList throw. That is caught
                    // and yields 0, the same as selecting the placeholder.
                    return (Convert.ToInt16(Convert.ToInt32(_lstItemBranches_SortOrder[_iItemBranches_Index])));
                }
                catch
                {
                }
                return 0;
            }
        }

        public String GetItemBranch_Desc(short iItemBranchId)
        {
            if (_lstItemBranches == null)
            {
                return "";
            }
            try
            {
                if (_lstItemBranches.ContainsKey(iItemBranchId))
                {
                    return (_lstItemBranches[iItemBranchId].sDesc);
                }
            }
            catch
            {
            }
            // Unknown branch ids give an empty description.
            return "";
        }
       

        //ItemBranches:
        public Dictionary<int, CKeyDesc> _lstItemBranches;
        public ArrayList _lstItemBranches_SortOrder;
        private int _iItemBranches_Index;
        public int iItemBranches_Index
        {
            get  //It actually holds the index and not really the ItemBranchId
            {
                return (_iItemBranches_Index);
            }
            set
            {
                _iItemBranches_Index = value;
            }
        }

    }
}
