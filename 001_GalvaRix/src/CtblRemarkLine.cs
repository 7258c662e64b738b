/*
 * Holds one remark identified by iItemId, etblTextRefType and iRefId, read and written through
 * BCDBInterface. Set the three key fields before calling LoadFromDB or InsUpd. LoadFromDB clears
 * sRemark, leaves it empty when no row comes back or the query fails, and returns true every time.
 */
using System;
using EldeTro;
using System.Data.SqlClient;

namespace GalvaRix
{
    public class CtblRemarkLine
    {
        private BCDBInterface _DBInterface;

        public short iItemId;
        public etblTextRefType_t etblTextRefType;
        public int iRefId;
        public string sRemark;

        public CtblRemarkLine(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        public bool LoadFromDB()
        {
            sRemark = "";
            try
            {
                sRemark = _DBInterface.dstblRemarks(iItemId, etblTextRefType, iRefId).Tables[0].Rows[0]["sRemark"].ToString();
            }
            catch (Exception oEx)
            {
            }
            return true;
        }


        public bool InsUpd()
        {
            return _DBInterface.InsUpdtblRemarks(iItemId, etblTextRefType, iRefId, sRemark);
        }
    }
}
