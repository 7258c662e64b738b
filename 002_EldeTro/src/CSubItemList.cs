/*
 * Caches the sub-item details of one item id, keyed by sub-item id, filled from the database
 * interface's dsSubItems result. The two-argument constructor only stores the interface and item
 * id; GetSI triggers the load on first use, and LoadFromDB can also be called directly to load, or
 * reload for another item. Lookups of unknown ids return an empty CSubItemDetails instead of null.
 */
namespace EldeTro{
    using System.Collections.Generic;
    using System.Data;
    public class CSubItemList{
        private BCDBInterface _DBInterface;
        private short _iItemId;
        /// <summary>
        /// Stays null until a load runs; GetSI treats null as not yet loaded.
        /// </summary>
        public Dictionary<int, CSubItemDetails> _lst;
		public CSubItemList(){
        }

        public CSubItemList(BCDBInterface a_DBInterface, short a_iItemId){
            _DBInterface = a_DBInterface;
            _iItemId = a_iItemId;
        }

        // Summarize : Load from DB but only when needed, not in the constructor for optimization purpuse
        private void LoadFromDB(){
            LoadFromDB(_DBInterface, _iItemId);
        }

        /// <summary>
        /// Replaces the stored interface and item id, then rebuilds the dictionary from scratch, so
        /// a reload discards all previous entries.
        /// </summary>
        public void LoadFromDB(BCDBInterface a_DBInterface, short a_iItemId){
            _DBInterface = a_DBInterface;
            _iItemId = a_iItemId;

            CSubItemDetails Child = null;
            DataSet dsQryRes = _DBInterface.dsSubItems(_iItemId, 0);
            // Created before any row is read, so a null or table-less result still leaves an
            // empty, non-null dictionary, and GetSI will then not retry the load.
            _lst = new Dictionary<int, CSubItemDetails>();
            // Only the first table is read; the null and table-count checks are repeated each
            // pass, ending the loop at once when there is no table.
            for (int iRow = 0; (dsQryRes != null) && (dsQryRes.Tables.Count > 0) && iRow < dsQryRes.Tables[0].Rows.Count; iRow++){
                DataRow drRow = dsQryRes.Tables[0].Rows[iRow];
                Child = new CSubItemDetails();
                // Each column is converted in its own try block, so a missing, DBNull or
                // non-convertible value leaves just that field at its default instead of dropping
                // the row.
                try{
                    Child.bAllowOverBooking = System.Convert.ToBoolean(drRow["bAllowOverBooking"]);
                } catch{
                }
                try{
                    Child.bDorm = System.Convert.ToBoolean(drRow["bDorm"]);
                } catch{
                }
                try{
                    Child.bExcStat = System.Convert.ToBoolean(drRow["bExcStat"]);
                } catch{
                }
				try
				{
					Child.bHide = System.Convert.ToBoolean(drRow["bHide"]);
				}
				catch
				{
				}
                try{
                    Child.bMngByBed = System.Convert.ToBoolean(drRow["bMngByBed"]);
                } catch{
                }
                try{
                    Child.iItemBranchId = System.Convert.ToInt16(drRow["iItemBranchId"]);
                } catch{
                }
                try{
                    Child.iItemId = System.Convert.ToInt16(drRow["iItemId"]);
                } catch{
                }
                try{
                    Child.iMaxAdults = System.Convert.ToInt16(drRow["iMaxAdults"]);
                } catch{
                }
                try{
                    Child.iMaxChilds = System.Convert.ToInt16(drRow["iMaxChilds"]);
                } catch{
                }
                try{
                    Child.iMaxInfants = System.Convert.ToInt16(drRow["iMaxInfants"]);
                } catch{
                }
                try{
                    Child.iMaxPersons = System.Convert.ToInt16(drRow["iMaxPersons"]);
                } catch{
                }
                try{
                    Child.iResFormDefaultAdults = System.Convert.ToInt16(drRow["iResFormDefaultAdults"]);
                } catch{
                }
                try{
                    Child.iSort = System.Convert.ToInt16(drRow["iSort"]);
                } catch{
                }
                try{
                    Child.iStandardPersons = System.Convert.ToInt16(drRow["iStandardPersons"]);
                } catch{
                }
                try{
                    Child.iSubItemId = System.Convert.ToInt32(drRow["iSubItemId"]);
                } catch{
                }
                try{
                    // sColor and sResFormName are set to empty strings rather than read from the
                    // row.
                    Child.sColor = "";
                } catch{
                }
                try{
                    Child.sName = System.Convert.ToString(drRow["sName"]);
                } catch{
                }
                try{
                    Child.sName_1 = System.Convert.ToString(drRow["sName_1"]);
                } catch{
                }
                try{
                    Child.sResFormName = "";
                } catch{
                }
                // Throws if two rows carry the same sub-item id, including two rows whose id
                // failed to convert and stayed 0; rows added before that remain in the dictionary.
                _lst.Add(Child.iSubItemId, Child);
            }
        }

        public CSubItemDetails GetSI(int iSubItemId){
            // The lazy load runs only when nothing is loaded yet and both a database interface and
            // a positive item id were supplied.
            if ((_lst == null) && (_DBInterface != null) && (_iItemId > 0)){
                LoadFromDB();
            }
            if ((_lst != null) && (_lst.ContainsKey(iSubItemId))){
                return _lst[iSubItemId];
            }else{
                // A miss returns a fresh default object, so callers never see null but can only
                // recognise a miss by its zero fields.
                return new CSubItemDetails();
            }
        }
    }
}
