/*
 * Fills in the BCCache_ItemExtrasPriceList base for item extras keyed by an int extra id. It
 * creates blank lines, loads DataSets through _DBInterface, fills lines from rows with Fill and
 * copies lines for callers.
 */
using System.Collections.Generic;
using EldeTro;
using EldeTro.Cache;
using System.Data;


namespace GalvaRix.Cache
{
    public class CCache_ItemExtrasPriceList : BCCache_ItemExtrasPriceList
    {
        BCDBInterface _DBInterface;

        public CCache_ItemExtrasPriceList(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public override bxItemExtrasPriceList NewLine(short iItemId, int iPK)
        {
            bxItemExtrasPriceList _new = new xItemExtrasPriceList();
            _new.iItemId = iItemId;
            _new.iExtraId = iPK;
            // The chained assignment sets all four text fields to the empty string, so a new line
            // starts with no null text.
            _new.sBarcode = _new.sCookOptions = _new.sDesc = _new.sDesc_1 = "";

            return _new;
        }
        /// <summary>
        /// The whole-item query passes 0 as the key, and _dsFirstTime reuses this overload.
        /// </summary>
        protected override DataSet _ds(short iItemId) { return _DBInterface.dsItemExtrasPriceList(iItemId, 0); }
        protected override DataSet _ds(short iItemId, int iPK) { return _DBInterface.dsItemExtrasPriceList(iItemId, iPK); }
        protected override DataSet _dsFirstTime(short iItemId) { return _ds(iItemId); }//This will fill the keys list
        protected override void Clean(ref bxItemExtrasPriceList L, DataRow dr)
        {
            // Unlike some sibling caches, there is no null-row check here; the row goes straight
            // to Fill.
            L.Fill(dr); 
        }
        protected override bxItemExtrasPriceList Copy(bxItemExtrasPriceList ToCopy)
        {
            return new xItemExtrasPriceList(ToCopy);
        }
        /// <summary>
        /// Returns a new list of new xItemExtrasPriceList objects built from the input, in the same
        /// order.
        /// </summary>
        protected override List<bxItemExtrasPriceList> Copy(List<bxItemExtrasPriceList> lstToCopy)
        {
            List<bxItemExtrasPriceList> lstReturn= new List<bxItemExtrasPriceList>();
            foreach (bxItemExtrasPriceList L in lstToCopy)
            {
                lstReturn.Add((bxItemExtrasPriceList)new xItemExtrasPriceList(L));
            }

            return lstReturn;
        }

    }//class CCache_ItemExtrasPriceList
}
