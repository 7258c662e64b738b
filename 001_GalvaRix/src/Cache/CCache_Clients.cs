/*
 * Supplies the client-light cache base class with its row sources and record handling. Row sets
 * come from the database interface, rows are applied to a record through its Fill method, and
 * copies are built as new xClientLight objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EldeTro;
using EldeTro.Cache;

namespace GalvaRix.Cache
{
    public class CCache_Clients : BCCache_Clients
    {
        BCDBInterface _DBInterface;
        public CCache_Clients(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public override bxClientLight NewLine(Int16 iItemId, int iPK)
        {
            bxClientLight L = new xClientLight();
            L.iItemId = iItemId;
            L.iClientId = iPK;
            // The chained assignment gives all five text fields an empty string.
            L.sFullName =
                    L.sID =
                    L.sAddress =
                    L.sHashClientId =
                    L.sTel1 = "";

            return L;
        }

        protected override DataSet _ds(Int16 iItemId)
        {
            // Passes -1 where the overload below passes the caller's key.
            return _DBInterface.dsClientLight(iItemId, -1);
        }

        protected override DataSet _ds(Int16 iItemId, int iPK)
        {
            return _DBInterface.dsClientLight(iItemId, iPK);
        }

        protected override DataSet _dsFirstTime(Int16 iItemId)
        {
            return _DBInterface.dsClientLight_FirstTime(iItemId);
        }

        protected override void Clean(ref bxClientLight L, DataRow dr) {
            L.Fill(dr);  
        }

        protected override bxClientLight Copy(bxClientLight ToCopy)
        {
            return new xClientLight(ToCopy);
        }

        /// <summary>
        /// Each element becomes a new xClientLight built from the source, so the returned list
        /// shares no element objects with lstToCopy.
        /// </summary>
        protected override List<bxClientLight> Copy(List<bxClientLight> lstToCopy)
        {
            List<bxClientLight> lstRetVal = new List<bxClientLight>();

            foreach (bxClientLight L in lstToCopy)
            {
                lstRetVal.Add(new xClientLight(L));
            }

            return lstRetVal;
        }
    }
}
