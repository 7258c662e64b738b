/*
 * Supplies the overrides that BCCache_Users declares: a blank user entry, whole-item and
 * single-user loads through BCDBInterface.dsUsers, a fill from a row via Fill, and copying. The
 * first load of an item uses the whole-item query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;

using EldeTro;
using EldeTro.Cache;

namespace GalvaRix.Cache
{
    public class CCache_Users : BCCache_Users
    {
        BCDBInterface _DBInterface;

        public CCache_Users(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        
        public override bxUsers NewLine(short iItemId, short iPK)
        {
            var tmp = new xUsers();
            tmp.iItemId = iItemId;
            tmp.iUserId = iPK;            
            // The text fields start as empty strings so a blank entry has no null strings.
            tmp.sEMailAdd = tmp.sFullName = tmp.sTel1 = tmp.sUserName = tmp.sUserPwd = "";
            return tmp;
        }
        protected override DataSet _ds(short iItemId)
        {
            return _DBInterface.dsUsers(iItemId);
        }
        protected override DataSet _ds(short iItemId, short iPK)
        {
            return _DBInterface.dsUsers(iItemId, iPK);
        }
        protected override DataSet _dsFirstTime(short iItemId)
        {
            return _ds(iItemId);
        }

        [SuppressMessage("Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails", Justification = "<Pending>")]
        protected override void Clean(ref bxUsers L, DataRow dr)
        {
            // Column mapping is in L.Fill; any exception it raises propagates to the caller.
            try
            {
                L.Fill(dr);
            }
            catch (Exception ex) { throw ex; }            
        }


        /// <summary>
        /// Callers get new xUsers objects rather than the cached instances; the list overload
        /// copies each element the same way.
        /// </summary>
        protected override bxUsers Copy(bxUsers ToCopy)
        {
            return new xUsers(ToCopy);
        }
        protected override List<bxUsers> Copy(List<bxUsers> lstToCopy)
        {
            List<bxUsers> lstRet = new List<bxUsers>();
            foreach (bxUsers item in lstToCopy)
            {
                lstRet.Add(new xUsers(item));
            }
            return lstRet;
        }
    }
}
