/*
 * A worker schedule line record, plus a subclass that saves itself through the database interface
 * passed to its constructor.
 */
using DateTime = System.DateTime;
using System;


namespace EldeTro
{
    public class BCWorkerSchudelerLine
    {
        #region Fields
        public int iLineId;
        public short iItemId;
        public int iWorkerId;
        public DateTime dtStart;
        public DateTime dtEnd;
        /// <summary>
        /// New lines start active.
        /// </summary>
        public bool bActive = true;
        
        #endregion  //- Fields

        #region Methods
        #endregion  //- Methods

    }

    public class CWorkerSchudelerLine : BCWorkerSchudelerLine
    {
        private BCDBInterface _DBInterface;
        #region Constructors
        public CWorkerSchudelerLine(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        #endregion  // Constructors

        #region Methods
        /// <summary>
        /// Passes this whole object to InsUpdWorkersScheduler and returns that call's int result
        /// unchanged. A null interface makes this throw.
        /// </summary>
        public int InsUpd()
        {
            return _DBInterface.InsUpdWorkersScheduler(this);
        }
        #endregion  //- Methods
    }
}
