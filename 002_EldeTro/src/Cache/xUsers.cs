/*
 * Concrete cached user record built on bxUsers. One constructor copies a bxUsers field by field,
 * and Fill loads the fields from a DataRow, with a default for each column that is a database
 * null. A null row leaves the object unchanged. Any exception inside Fill is swallowed, so fields
 * assigned before the failing column keep their new values.
 */
using System;
using System.Data;

namespace EldeTro.Cache
{
    public class xUsers : bxUsers
    {
        public xUsers()
        {
        }

        public xUsers(bxUsers ToCopy)
        {
            bActive = ToCopy.bActive;
            bMidaliaNewsLetter = ToCopy.bMidaliaNewsLetter;
            iBranchItemId = ToCopy.iBranchItemId;
            iItemId = ToCopy.iItemId;
            iPermission = ToCopy.iPermission;
            iUserId = ToCopy.iUserId;
            sEMailAdd = ToCopy.sEMailAdd;
            sFullName = ToCopy.sFullName;
            sTel1 = ToCopy.sTel1;
            sUserName = ToCopy.sUserName;
            sUserPwd = ToCopy.sUserPwd;
        }

        public override void Fill(DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    // A null bActive counts as active (true), but a null newsletter flag on the
                    // next line counts as false.
                    bActive = (dr.IsNull("bActive") || Convert.ToBoolean(dr["bActive"]));
                    // iItemId has no null check. A DBNull here makes Convert.ToInt16 throw, so
                    // only bActive has been set when the catch ends the fill.
                    iItemId = Convert.ToInt16(dr["iItemId"]);
                    bMidaliaNewsLetter = ((!dr.IsNull("bMidaliaNewsLetter")) && Convert.ToBoolean(dr["bMidaliaNewsLetter"]));
                    iBranchItemId = dr.IsNull("iBranchItemId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iBranchItemId"]);
                    iPermission = dr.IsNull("iPermission") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iPermission"]);
                    iUserId = dr.IsNull("iUserId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iUserId"]);
                    // Null text columns become empty strings, unlike xAgents.Fill, which keeps
                    // null for sName.
                    sEMailAdd = dr.IsNull("sEMailAdd") ? "" : dr["sEMailAdd"].ToString();
                    sFullName = dr.IsNull("sFullName") ? "" : dr["sFullName"].ToString();
                    sTel1 = dr.IsNull("sTel1") ? "" : dr["sTel1"].ToString();
                    sUserName = dr.IsNull("sUserName") ? "" : dr["sUserName"].ToString();
                    sUserPwd = dr.IsNull("sUserPwd") ? "" : dr["sUserPwd"].ToString();
                }
            }
            catch
            {
            }
        }

    }
}
