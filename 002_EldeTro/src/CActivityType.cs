/*
 * Keeps activity-type records in a dictionary keyed by the sKey string of a COrderKey, with
 * lookups by key, by position and by an id pair. Each lookup returns null instead of throwing when
 * the entry is missing or the input is bad, and Add replaces any record already stored under the
 * same key.
 */
using System.Collections.Generic;
using System.Linq;
using  System.Data;
namespace EldeTro
{
    public class CActivityTypesList: CActivityTypesListBase
    {
        public System.Data.DataSet ds;
    }
    public class CActivityTypesListBase
    {
        public Dictionary<string, CActivityTypeBase> lst = new Dictionary<string, CActivityTypeBase>();
        public CActivityTypeBase this[EldeTro.COrderKey Key]
        {
            get
            {
                try
                {
                    return lst[Key.sKey];
                }
                catch { }
                return null;
            }
        }
        /// <summary>
        /// Copies the values into a new list on every call, so the position follows the
        /// dictionary's enumeration order and each read pays for a full copy; an index out of range
        /// yields null.
        /// </summary>
        public CActivityTypeBase this[int iIndex]
        {
            get
            {
                try
                {
                    List<CActivityTypeBase> lstVals = lst.Values.ToList<CActivityTypeBase>();
                    return lstVals[iIndex];
                }
                catch { }
                return null;
            }
        }
        public CActivityTypeBase this[short iItemActivityId, int iActivityId]
        {
            get
            {
                try
                {
                    return lst[new EldeTro.COrderKey(iItemActivityId, iActivityId).sKey];
                }
                catch { }
                return null;
            }
        }
        /// <summary>
        /// Overwrites the record when the key string is already present, so a duplicate key never
        /// throws.
        /// </summary>
        public void Add(EldeTro.COrderKey Key, CActivityTypeBase Value)
        {
            if (lst.ContainsKey(Key.sKey))
            {
                lst[Key.sKey] = Value;
            }
            else
            {
                lst.Add(Key.sKey, Value);
            }
        }
    }
    public class CActivityTypeBase
    {
        public short iActivityItemId;
        public short iActivityId;
        public string sDesc;
        public bool bActive;
        public short iActivityType;
        public short iQty = 1;
        public short iSort;
        public short iDeptId;
        public short iDefaultCleanId;
        public bool bAutoSched_OnBlockGame;

        /// <summary>
        /// Resets to defaults with iQty back to 1 and bActive true, but leaves iDeptId and
        /// bAutoSched_OnBlockGame untouched.
        /// </summary>
        public void Clear()
        {
            this.iActivityId = this.iActivityItemId = 0; 
            sDesc = "";
            bActive = true;
            iActivityType = 0;
            iQty = 1;
            iSort = 0;
            iDefaultCleanId = 0;
        }
    }
}
