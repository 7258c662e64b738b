/*
 * Declares the cache base that stores user records under a short key per iItemId, and the abstract
 * user record whose Fill a concrete subclass implements to load its fields from a DataRow.
 */
using System.Data;
using System.Linq;

namespace EldeTro.Cache
{
    public abstract class BCCache_Users : BCCache_KeyValueTbl<short, bxUsers>
    {
    }
    #region Base
    public abstract class bxUsers
    { 
        public short iItemId;
        public short iUserId;
        public string sFullName;
        public string sUserName;
        public string sUserPwd;
        public short iPermission;
        public bool bActive;
        public string sEMailAdd;
        public short iBranchItemId;
        public bool bMidaliaNewsLetter;
        public string sTel1;
        public abstract void Fill(System.Data.DataRow dr); // Fill from row in tables.
    }
    #endregion
}
