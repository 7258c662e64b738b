/*
 * Looks up service-worker names for an item's parent item, loading them from ServiceWorkers the
 * first time a name is asked for.
 */
using System.Data;
using EZdb;
using EldeTro;

namespace GarbeZa
{
    public class CWaiters
    {
        CMdb _mdb;
        CItem _Item;
        DataSet dsWaiters;


        public CWaiters(CMdb a_mdb, CItem a_Item)
        {
            _mdb = a_mdb;
            _Item = a_Item;
        }

        /// <summary>
        /// Each call replaces dsWaiters with a fresh query result for the parent item id.
        /// </summary>
        public void Init()
        {
            if (dsWaiters == null)
            {
                dsWaiters = new System.Data.DataSet();
            }
            else
            {
                dsWaiters.Clear();
            }
            string sQry = string.Format("select iWorkerId, sName from ServiceWorkers where iItemId = {0}", _Item.iParentItemId);
            dsWaiters = _mdb.ds(sQry);
        }

        public string GetWaiteName(int iWaiterId)
        {
            DataView dv;
            string sName = "";
            if (dsWaiters == null)
            {
                Init();
            }
            dv = dsWaiters.Tables[0].DefaultView;
            // Filters the cached table's default view by worker id, and an unknown id yields an
            // empty string. The filter stays set on that view afterwards.
            dv.RowFilter = "iWorkerId = " + iWaiterId.ToString();
            if (dv.Count > 0)
            {
                sName = dv[0]["sName"].ToString();
            }
            return sName;
        }
    }
}
