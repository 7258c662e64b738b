/*
 * Holds one text value identified by iItemId, etblTextRefType and iRefId, read and written through
 * BCDBInterface. Set the keys first. LoadFromDB resets sText to empty, keeps it empty on a missing
 * row or error and always returns true, while InsUpd returns the interface's own result.
 */
using EldeTro;
using System.Data.SqlClient;

namespace GalvaRix
{
    public class CtblTextLine
    {
        private BCDBInterface _DBInterface;

        public short iItemId;
        public etblTextRefType_t etblTextRefType;
        public int iRefId;
        public string sText;

        public CtblTextLine(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        
        public bool LoadFromDB()
        {
            sText = "";
            try
            {
                sText = this._DBInterface.dstblTexts(iItemId, etblTextRefType, iRefId).Tables[0].Rows[0]["sText"].ToString();
            }
            catch
            {                
            }
            return true;
        }

        public bool InsUpd()
        {
            return _DBInterface.InsUpdtblTexts(iItemId, etblTextRefType, iRefId, sText);
        }
    }
}
