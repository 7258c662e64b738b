/*
 * Adapts the BCCache_SubItems base to sub-items keyed by an int id. It creates blank lines, loads
 * DataSets through _DBInterface, fills lines with Fill and copies them for callers.
 */
using System.Collections.Generic;
using EldeTro;
using EldeTro.Cache;
using System.Data;

namespace GalvaRix.Cache
{
	public class CCache_SubItems : BCCache_SubItems
	{
		BCDBInterface _DBInterface;

		public CCache_SubItems(BCDBInterface a_DBInterface)
		{
			_DBInterface = a_DBInterface;

		}


		public override RalteRia.Data.Cache.bxSubItems NewLine(short iItemId, int iPK)
		{
			xSubItems _new = new xSubItems();
			_new.iItemId = iItemId;
			_new.iSubItemId = iPK;
			// The chained assignment sets the three name fields to the empty string, so a new line
			// starts with no null names.
			_new.sName_1 = _new.sResFormName = _new.sName = "";

			return _new;
		}
		/// <summary>
		/// The whole-item query uses the one-argument overload of dsSubItems.
		/// </summary>
		protected override DataSet _ds(short iItemId) { return _DBInterface.dsSubItems(iItemId); }
		protected override DataSet _ds(short iItemId, int iPK) { return _DBInterface.dsSubItems(iItemId, iPK); } 
		/// <summary>
		/// Loads the whole table, from which the base builds its list of keys.
		/// </summary>
		protected override DataSet _dsFirstTime(short iItemId) { return _ds(iItemId); }//This will fill the keys list
		// ...................................................................................
		// Adaptation classes

		protected override void Clean(ref RalteRia.Data.Cache.bxSubItems L, DataRow dr)
		{
			// Filling is left entirely to Fill, with no null-row check here.
			L.Fill(dr);
		}
		protected override RalteRia.Data.Cache.bxSubItems Copy(RalteRia.Data.Cache.bxSubItems ToCopy)
		{
			return new xSubItems(ToCopy);
		}
		/// <summary>
		/// Returns a new list of new xSubItems built from the input, in the same order.
		/// </summary>
		protected override List<RalteRia.Data.Cache.bxSubItems> Copy(List<RalteRia.Data.Cache.bxSubItems> lstToCopy)
		{
			List<RalteRia.Data.Cache.bxSubItems> lstReturn = new List<RalteRia.Data.Cache.bxSubItems>();
			foreach (RalteRia.Data.Cache.bxSubItems L in lstToCopy)
			{
				lstReturn.Add((RalteRia.Data.Cache.bxSubItems)new xSubItems(L));
			}

			return lstReturn;
		}
	}//class CCache_SubItems 
}
