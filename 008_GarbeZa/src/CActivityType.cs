/*
 * Loads and saves one activity type row, keyed by iItemId and iActivityId, in the ActivitiesTypes
 * table. Fill copies the matching row into the fields. InsUpd writes them back by direct SQL, or
 * through one service call once Service is assigned. mdb must be assigned before Fill or a local
 * InsUpd.
 */
using EldeTro;
using System;
using System.Data;

using EZMisc;
using EZdb;

namespace GarbeZa
{
	public class CActivityType
	{
		public short iItemId;
		public short iActivityId;
		public string sDesc;
		public bool bActive;
		public short iActivityType;
		public short iQty = 1;
		public short iSort = 0;
		public short iDeptId;
		public short iDefaultCleanId = 0;

		private CMdb _mdb;
		public CMdb mdb{set{
						   _mdb = value;}}
		private CWebService _Service;
		public CWebService Service{set{
				_Service = value;}}

		public CActivityType()
		{
		}

		public void Clear()
		{
			iItemId = iActivityId = 0;
			sDesc = "";
			bActive = true;
			iActivityType = 0;
			iQty = 1;
			iSort = 0;
			iDefaultCleanId = 0;
		}

		public short Fill()
		{
			DataSet ds;
			// Returns iActivityId on success, and 0 when either key is not positive, no row
			// matches or anything throws. A failure partway can leave some fields already
			// overwritten.
			if(iItemId > 0 && iActivityId > 0)
			{
				try
				{
			string s = "select * from ActivitiesTypes where iItemId = @iItemId and iActivityId = @iActivityId";
			s = s.Replace("@iItemId", iItemId.ToString());
			s = s.Replace("@iActivityId", iActivityId.ToString());
			ds = _mdb.ds(s);
			if(ds.Tables[0].Rows.Count > 0)
			{
				DataRow dr = ds.Tables[0].Rows[0];
				sDesc = dr["sDesc"].ToString();
				bActive = Convert.ToBoolean(dr["bActive"]);
				iActivityType = Convert.ToInt16(dr["iType"]);
				iQty = Convert.ToInt16(dr["iQty"]);
				iSort = Convert.ToInt16(dr["iSort"]);
				// A null or absent column throws here, so iDefaultCleanId falls back to 0 instead
				// of failing the whole load.
				try
				{
					iDefaultCleanId = Convert.ToInt16(dr["iDefaultCleanId"]);
				}
				catch
				{
					iDefaultCleanId = 0;
				}
			}
			else
				return 0;
				}
				catch
				{
					return 0;
				}

			}
			else
				return 0;
			return iActivityId;
		}

		public short InsUpd()
		{
			string s;
			bool b = true;

			if(_Service == null)
			{
				string sInsert = "insert into ActivitiesTypes (iItemId, iActivityId, sDesc, iDeptId, bActive, iType, iQty, iSort, dtRepl, iDefaultCleanId) Values (@iItemId, @iActivityId, '@sDesc', @iDeptId, @bActive, @iType, @iQty, @iSort, '@dtRepl', @iDefaultCleanId)";
				string sUpdate = "update ActivitiesTypes set sDesc = '@sDesc', iDeptId = @iDeptId, bActive = @bActive, iType = @iType, iQty = @iQty, iSort = @iSort, dtRepl = '@dtRepl', iDefaultCleanId = @iDefaultCleanId where iItemId = @iItemId and iActivityId = @iActivityId";
				if(iActivityId == 0)
				{
			// A new record takes the item's highest id plus one, so 7 becomes 8; if the read
			// throws, numbering starts at 1.
			s = "SELECT MAX(iActivityId) from ActivitiesTypes where iItemId = @iItemId";
			s = s.Replace("@iItemId", iItemId.ToString());
			try
			{
				iActivityId = Convert.ToInt16(_mdb.ExecuteIntScalar(s));
			}
			catch
			{
				iActivityId = 0;
			}
			iActivityId ++;
					s = sInsert;
				}
				else
				{
			s = sUpdate;
				}

				s = s.Replace("@iItemId", iItemId.ToString());
				s = s.Replace("@iActivityId", iActivityId.ToString());
				// Doubled single quotes keep the description inside its quoted literal; a null
				// description is stored as empty text.
				s = s.Replace("@sDesc", (sDesc ?? "").Replace("'", "''"));
				s = s.Replace("@iDeptId", iDeptId.ToString());
				s = s.Replace("@bActive", bActive?"1":"0");
				s = s.Replace("@iType", iActivityType.ToString());
				s = s.Replace("@iQty", iQty.ToString());
				s = s.Replace("@iSort", iSort.ToString());
				s = s.Replace("@dtRepl", dt.Now().ToString("yyyy-MM-dd HH:mm"));
				s = s.Replace("@iDefaultCleanId", iDefaultCleanId.ToString());

			b = _mdb.ExecuteSQL(s);
			if(!b)
			{
				// Resetting to 0 means a freshly numbered record that failed to save does not
				// report an id that was never stored.
				iActivityId = 0;
			}
			}
			else
			{
				short x = 0;
	x = _Service.InsUpdActivityType(iItemId, iActivityId, sDesc, iDeptId, bActive, iActivityType, iQty, iSort, iDefaultCleanId);
			// Only a new record takes the id the service returns; an existing id is kept whatever
			// the service answers.
			if(iActivityId == 0)
			{
				iActivityId = x;
			}
			}
			return iActivityId;
		}

	}

}
