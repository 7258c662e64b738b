/*
 * Declares the fields of one cached cleaning line and an abstract Fill that subclasses implement
 * to load those public fields from a DataRow.
 */
using System;
using System.Data;

namespace EldeTro.Cache
{
    public abstract class bxCleaningsLines
    {

        #region "Variables"

        public int iLineId;
        public short iItemId;
        public short iRefType;
        public bool bManualSched;
        public short iRoomId;
        public int iRefLineId;
        public DateTime dtDate;
        public short iCleanId;
        public int iServiceWorker;
        public short iLineStatus;
        #endregion

        #region "Functions"

        public abstract void Fill(DataRow dr);

        #endregion
    }
}
