/*
 * Keeps a per-item, in-memory cache of bxAdds line records loaded through BCDBInterface, storing
 * each record once by line id and referencing it from two indexes: one by order key (line type
 * plus order id) and one by calendar date. When _bTrustCache is set, each Get overload first tries
 * the cache under the item's read lock and accepts a result only if the index bucket and every
 * line in it are marked clean; it then returns new xAdds copies. On a miss it queries the
 * database, first loading the whole range from today to CMisc.dtEnd_Cache_FirstTime if the item's
 * date index is still empty. It then merges the rows under the write lock through the Clean
 * overloads and _Clean, and reads the result again. MarkDirty flags lines, moves them between date
 * buckets, or inserts dirty placeholders into clean buckets so that the next Get reloads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using EldeTro;
using EldeTro.Cache;

namespace GalvaRix.Cache{
    public class CCache_Adds : BCCache_Adds{
        BCDBInterface _DBInterface;
        /// <summary>
        /// Primary store per item id, mapping line id to record. A record here is the same
        /// CCache_xAdds instance that the index lists hold, so changing its fields (bClean, dates)
        /// shows through every index.
        /// </summary>
        Dictionary<Int16, Dictionary<int, bxAdds>> _Data = new Dictionary<short, Dictionary<int, bxAdds>>();
        /// <summary>
        /// Per item, groups line records by OrderKey(line type, order id). A bucket's bClean means
        /// the whole order was loaded from the database; its LinePoiters list holds the records
        /// themselves.
        /// </summary>
        Dictionary<Int16, Dictionary<COrderKeyLight, CCache_Index< bxAdds  >>  > _Ix_OrderId = new Dictionary<short, Dictionary<COrderKeyLight, CCache_Index<bxAdds >> >();
        /// <summary>
        /// Per item, groups line records by date at midnight. A bucket is marked clean once that
        /// day was loaded, even if it holds no lines. A missing or empty inner dictionary means the
        /// item has not had its first range load yet, which the Get overloads test through
        /// bNeedToCheckStatus.
        /// </summary>
        Dictionary<Int16, Dictionary<DateTime, CCache_Index< bxAdds   >  >>  _Ix_dtDate = new Dictionary<short, Dictionary<DateTime, CCache_Index<bxAdds >>>();
        /// <summary>
        /// One reader/writer locker per item id, created on demand by LockerAdd before any access;
        /// the Get, Clear and MarkDirty methods read and change the three dictionaries of an item
        /// only between that locker's Enter and Exit calls.
        /// </summary>
        Dictionary<Int16, CCache_Locker> _Locker = new Dictionary<short, CCache_Locker>();
        public CCache_Adds(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        #region Clear
        /// <summary>
        /// Empties the record store and both indexes of one item under its write lock but keeps the
        /// item keys, so the next Get finds an empty date index and reloads the full date range
        /// first. The exception is held in myEx so that Exit_Write runs before it is rethrown.
        /// </summary>
        public override void Clear(Int16 iItemId)
        {
            Exception myEx = null;
            LockerAdd(iItemId, ref _Locker);
            _Locker[iItemId].Enter_Write();
            try
            {
                if (_Data.ContainsKey(iItemId))
                    _Data[iItemId].Clear();
                if(_Ix_OrderId .ContainsKey(iItemId )) 
                    _Ix_OrderId[iItemId].Clear();
                if (_Ix_dtDate.ContainsKey(iItemId))
                    _Ix_dtDate[iItemId].Clear();
            }
            catch(Exception ex )
            {
                myEx = ex;
            }

            _Locker[iItemId].Exit_Write();
            if (myEx != null)
                throw myEx;
            
        }
        #endregion
        #region Get
        #region Method overloading: Multi Lines
        /// <summary>
        /// Returns copies of all lines of one order and line type. A zero item or order id returns
        /// an empty list without taking the lock or touching the database. Returns null when
        /// reading the cache or merging database rows fails.
        /// </summary>
        public override List<bxAdds> Get(Int16 iItemId, int iOrderId, Int16 iLineType){ 
            bool bOK = true;
            bool bCacheIsReady = false;
            Exception myEx = null;
            List<bxAdds> res = null;
            bool bNeedToCheckStatus = false;
            if (iOrderId == 0 || iItemId == 0) return new List<bxAdds>();
           
            LockerAdd(iItemId, ref _Locker); 
         
           
            if (_bTrustCache){
                _Locker[iItemId].Enter_Read("Adds1");
                try{
                    // True when the item has no date index yet or it is empty, meaning the
                    // start-up range load from today to the cache end date has not yet run for
                    // this item.
                    bNeedToCheckStatus = !(_Ix_dtDate.ContainsKey(iItemId)) || _Ix_dtDate[iItemId].Keys.Count == 0 ?  true : false; 
                    // The cached order bucket is used only if it was fully loaded and every line
                    // in it is still clean; one dirty line, such as a placeholder added by
                    // MarkDirty, forces a reload of the whole order.
                    if (_Ix_OrderId.ContainsKey(iItemId) &&  _Ix_OrderId[iItemId] .ContainsKey(OrderKey (iLineType , iOrderId)))
                        if (_Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].bClean)
                        { 
                            bCacheIsReady = true;
                            foreach (CCache_xAdds ix in _Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters)
                                   bCacheIsReady = ix.bClean ? bCacheIsReady : false;
                            if (bCacheIsReady)

                                res = Copy (_Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters);
                        }
                }
                catch
                {
                    // A failure while reading sets bOK false, which skips the database load and
                    // makes the method return null.
                    bOK = false;
                }
                _Locker[iItemId].Exit_Read();
                if (bOK && res != null)
                    return res;
            }
         
            // Reached on a cache miss or when _bTrustCache is off; in the latter case the database
            // is queried on every call.
            if (bOK && !bCacheIsReady)  {
                DataSet ds;
                if (bNeedToCheckStatus)
                {
                   DateTime dtStart = DateTime.Today ;
                   DateTime dtEnd = CMisc.dtEnd_Cache_FirstTime();                 
                   ds = _DBInterface.dsAdds(iItemId, dtStart, dtEnd);
                    _Locker[iItemId].Enter_Write();
                    try
                    {
                        // Tested again under the write lock because another thread may have
                        // finished the range load while this one was querying the database; the
                        // range rows are then merged only once.
                        bNeedToCheckStatus = !(_Ix_dtDate.ContainsKey(iItemId)) || _Ix_dtDate[iItemId].Keys.Count == 0 ?  true : false; 
                        if(bNeedToCheckStatus)
                            Clean(iItemId, dtStart,  dtEnd , ds);  
                    }
                    catch (Exception ex)
                    {
                        myEx = ex;
                        bOK = false;
                    }
                    _Locker[iItemId].Exit_Write();
                    // The lock is released before the exception is rethrown, so a failing range
                    // load does not leave the item locked.
                    if (myEx != null)
                        throw myEx;
                }
                // The order's rows are fetched even after a range load, since its lines may carry
                // dates outside that range; Clean then marks the order bucket clean.
                ds = _DBInterface.dsAdds(iItemId, iOrderId, iLineType);
                _Locker[iItemId].Enter_Write();
                try{
                    Clean(iItemId, iOrderId, iLineType, ds);
                }catch (Exception ex){
                    myEx = ex;
                    bOK = false;
                }
                _Locker[iItemId].Exit_Write();
        }

        // The result is read under a new read lock from the bucket just filled, so it reflects
        // whatever the bucket holds by then, including changes other threads made after the write
        // lock was released.
        if (bOK){
                _Locker[iItemId].Enter_Read("Adds2");
                try{
                    res = Copy(_Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters);
                }catch (Exception ex)
                {
                    myEx = ex;
                    bOK = false;
                }
                _Locker[iItemId].Exit_Read();
            }
            if (!bOK) return null;
            return res;
        }
        #endregion
        #region Method overloading: Single Line
        /// <summary>
        /// Returns a copy of one line by id, reloading it from the database when it is absent or
        /// flagged dirty; returns null if a read or a merge fails.
        /// </summary>
        public override bxAdds Get(Int16 iItemId, int iLineId){
            bool bOK = true;
            bool bCacheIsReady = false;
            bxAdds res = null;
            Exception myEx = null;
            bool bNeedToCheckStatus = false;
            LockerAdd(iItemId, ref _Locker); 
     
            if (_bTrustCache){
                _Locker[iItemId].Enter_Read("Adds3");
                try{
                    bNeedToCheckStatus = !(_Ix_dtDate.ContainsKey(iItemId)) || _Ix_dtDate[iItemId].Keys.Count == 0 ?  true : false; 
                    // Only the record's own bClean flag decides a hit here; the index buckets are
                    // not consulted.
                    if (_Data.ContainsKey(iItemId))
                        if (_Data[iItemId].ContainsKey(iLineId) && ((CCache_xAdds)_Data[iItemId][iLineId]).bClean)
                            bCacheIsReady = true;
                    if (bCacheIsReady)
                        res = Copy(_Data[iItemId][iLineId]);
                }
                catch(Exception ex){
                    myEx = ex;
                    bOK = false;
                }
                _Locker[iItemId].Exit_Read();
                // An exception in the read phase leaves res null and bOK false, so control skips
                // the database load and the method returns null.
                if (res != null)
                    return res;
            }
            
            if (bOK && !bCacheIsReady){
                DataSet ds;
                if (bNeedToCheckStatus)
                {
                    DateTime dtStart = DateTime.Today;
                    DateTime dtEnd = CMisc.dtEnd_Cache_FirstTime();
                    ds = _DBInterface.dsAdds(iItemId, dtStart, dtEnd);
                    _Locker[iItemId].Enter_Write();
                    try
                    {
                        bNeedToCheckStatus = !(_Ix_dtDate.ContainsKey(iItemId)) || _Ix_dtDate[iItemId].Keys.Count == 0 ? true : false;
                        if (bNeedToCheckStatus)
                            Clean(iItemId, dtStart,dtEnd, ds);
                    }
                    catch (Exception ex)
                    {
                        myEx = ex;
                        bOK = false;
                    }
                    _Locker[iItemId].Exit_Write();
                    if (myEx != null)
                        throw myEx;
                }
                // Clean hands only the first returned row, or null when none came back, to _Clean
                // for this line id.
                ds = _DBInterface.dsAdds(iItemId, iLineId);
                _Locker[iItemId].Enter_Write();
                try{
                    Clean(iItemId, iLineId, ds);
                }  catch (Exception ex)
                {
                    myEx = ex;
                    bOK = false;
                }
                _Locker[iItemId].Exit_Write();
        }

        if (bOK){
                _Locker[iItemId].Enter_Read("Adds4");
                try{
                    res = Copy(_Data[iItemId][iLineId]);
                }catch (Exception ex){
                    myEx = ex;
                    bOK = false;
                }
                _Locker[iItemId].Exit_Read();
            }
            if (!bOK) return null;
            return res;
        }
        #endregion
        #region Method overloading: By Date
        /// <summary>
        /// Returns copies of all lines dated on the given day, rethrowing any failure once the lock
        /// is released.
        /// </summary>
        public override List<bxAdds >  Get(Int16 iItemId, DateTime dtValue){
            bool bOK = true;
            bool bCacheIsReady = false;
            List<bxAdds> res = null;
            Exception myEx = null;
            // Round-trips the value through its short date string to drop the time of day, so the
            // key matches the midnight dates stored in _Ix_dtDate; for example 14:30 on a day
            // becomes 00:00 of that day.
            dtValue = Convert.ToDateTime(dtValue.ToShortDateString());
            bool bNeedToCheckStatus = false;
            LockerAdd(iItemId, ref _Locker);
          
            if (_bTrustCache){
                _Locker[iItemId].Enter_Read("Adds5");
                try{
                    bNeedToCheckStatus = !(_Ix_dtDate.ContainsKey(iItemId)) || _Ix_dtDate[iItemId].Keys.Count == 0 ? true : false;
                    if (_Ix_dtDate.ContainsKey(iItemId) && _Ix_dtDate[iItemId].ContainsKey(dtValue))
                    {
                        // The day's bucket must be clean and so must every line in it. A clean,
                        // empty bucket yields an empty list, meaning the day is known to have no
                        // lines.
                        if (!_Ix_dtDate[iItemId][dtValue].bClean)
                            bCacheIsReady = false;
                        else
                        {
                            bCacheIsReady = true;
                            foreach (CCache_xAdds ix in _Ix_dtDate[iItemId][dtValue].LinePoiters)
                                bCacheIsReady = ix.bClean ? bCacheIsReady : false;
                        }
                        if (bCacheIsReady)
                            res = Copy(_Ix_dtDate[iItemId][dtValue].LinePoiters);
                    }
                }catch (Exception ex){
                    myEx = ex;
                    bOK = false;
                }
                _Locker[iItemId].Exit_Read();
                // Unlike the order overload, a read failure here is rethrown after the lock is
                // released.
                if (myEx != null)
                    throw myEx;
                if (res != null)
                    return res;
            }
            
            if (bOK && !bCacheIsReady){
                DataSet ds;
                // Declared outside the branch below because the range test further down needs them
                // even when no range load runs.
                DateTime dtStart = DateTime.Today;
                DateTime dtEnd = CMisc.dtEnd_Cache_FirstTime();
                if (bNeedToCheckStatus)
                {
                    ds = _DBInterface.dsAdds(iItemId, dtStart, dtEnd );
                    _Locker[iItemId].Enter_Write();
                    try
                    {
                        bNeedToCheckStatus = !(_Ix_dtDate.ContainsKey(iItemId)) || _Ix_dtDate[iItemId].Keys.Count == 0 ? true : false;
                        if (bNeedToCheckStatus)
                            Clean(iItemId, dtStart, dtEnd, ds);
                    }
                    catch (Exception ex)
                    {
                        myEx = ex;
                        bOK = false;
                    }
                    _Locker[iItemId].Exit_Write();
                    if (myEx != null)
                        throw myEx;
                }
                // Skips the single-day query only when this call itself did the range load and the
                // day lies inside it. With today the 10th and a cache end of the 17th, a request
                // for the 12th is served from the range just loaded. A request for the 20th
                // queries that day alone, as does any request made after another thread did the
                // range load, since bNeedToCheckStatus then turned false under the lock.
                if(!(bNeedToCheckStatus && dtStart <= dtValue && dtValue <= dtEnd ) ) 
                { 
                    ds = _DBInterface.dsAdds(iItemId, dtValue);
                    _Locker[iItemId].Enter_Write();
                    try
                    {
                        Clean(iItemId, dtValue, ds);
                    }
                    catch (Exception ex)
                    {
                        myEx = ex;
                        bOK = false;
                    }
                    _Locker[iItemId].Exit_Write();
                    if (myEx != null)
                        throw myEx;
                }
        }

        if (bOK){
                _Locker[iItemId].Enter_Read("Adds6");
                try{
                    res = Copy(_Ix_dtDate[iItemId][dtValue].LinePoiters);
                }catch (Exception ex){
                    myEx = ex;
                    bOK = false;
                }
                _Locker[iItemId].Exit_Read();
                if (myEx != null)
                    throw myEx;
            }
            if (!bOK) return null;
            return res;
        }
        #endregion
        #endregion
        #region MarkDirty
        /// <summary>
        /// Marks a line dirty without a date. The sentinel 2001-01-01 makes the full overload treat
        /// the date as unknown, so date buckets are left untouched and a line not yet cached can be
        /// added only to its order bucket.
        /// </summary>
        public override void MarkDirty(Int16 iItemId, int iLineId, int iOrderId, Int16 iLineType){
            DateTime dt = Convert.ToDateTime("2001-01-01");
            MarkDirty(iItemId, iLineId, iOrderId, iLineType,  dt);
        }

        /// <summary>
        /// Loads the order's lines through Get, possibly from the database, and marks each one
        /// dirty with its own stored date; since that date matches the cached one, each line keeps
        /// its date bucket.
        /// </summary>
        public override void MarkDirtk_ByOrderId(Int16 iItemId, int iOrderId, short iLineType)
        {
            List<bxAdds> lst = Get(iItemId, iOrderId, iLineType);
            foreach (bxAdds irec in lst)
                MarkDirty(irec.iItemId, irec.iLineId, irec.iOrderId, irec.iLineType, irec.dtValue);
        }
        /// <summary>
        /// Flags a cached line dirty and, when a new date is given, moves it to that date's bucket.
        /// A line not yet cached is added as a dirty placeholder to any clean bucket it belongs to,
        /// so the next Get sees a dirty member and reloads. Does nothing when _bTrustCache is off.
        /// </summary>
        public override void MarkDirty(Int16 iItemId, int iLineId, int iOrderId, Int16 iLineType, DateTime dtValue){
            bool bNewValue;
            DateTime dtPrev;
            if (!_bTrustCache) return;
            bool bLineIdInCache = false;
            bool bIx_dtDateInCache = false;
            bool bIx_OrderIdInCache = false;
            Exception myEx = null;
            bool bNeedToCheckStatus = false;
            try{
                // Normalizes the date to midnight; if the conversion throws, the sentinel
                // 2001-01-01 stands for no date.
                dtPrev = dtValue = Convert.ToDateTime(dtValue.ToShortDateString());
            }catch{
                dtPrev = dtValue = Convert.ToDateTime("2001-01-01");
            }
            // bNewValue is false only for the sentinel date, which turns off every date-index
            // change below.
            bNewValue = dtValue == Convert.ToDateTime("2001-01-01") ? false : true;
     
            LockerAdd(iItemId, ref _Locker);
            // Diagnostic trail: each stage appends a marker, so the message logged with an
            // exception shows how far the method got.
            string sMsg = $"{iItemId},{iLineId},{iLineType},{dtValue}";
            sMsg += "Part I.";
            // This first phase only reads and records what is cached; the changes happen
            // afterwards in separate write-locked phases, so the cache may change between them.
            _Locker[iItemId].Enter_Read("Adds.MarkDirty1");
            try{
                if (_Data.ContainsKey(iItemId))
                {
                    if (_Data[iItemId].ContainsKey(iLineId))
                    {
                        sMsg += " *1*";
                        CCache_xAdds L = (CCache_xAdds)_Data[iItemId][iLineId];
                        bLineIdInCache = true;
                        try
                        {
                            // Remembers the line's cached date, which is used below to detect a
                            // move between date buckets.
                            dtPrev = L.dtValue.Date;
                        }
                        catch { }
                    }
                    // For an uncached line, notes whether the target day's bucket is clean; a
                    // placeholder matters only in a bucket that Get would otherwise trust.
                    if (!bLineIdInCache && bNewValue && _Ix_dtDate.ContainsKey(iItemId) && _Ix_dtDate[iItemId].ContainsKey(dtValue))
                    {
                        sMsg += " *2*";
                        bIx_dtDateInCache = _Ix_dtDate[iItemId][dtValue].bClean;

                    }
                    if (!bLineIdInCache && (_Ix_OrderId.ContainsKey(iItemId)) && _Ix_OrderId[iItemId].ContainsKey(OrderKey(iLineType, iOrderId )))
                    {
                        sMsg += " *3*";
                        bIx_OrderIdInCache = _Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].bClean;
                    }

                }
                else
                {
                    // Nothing is cached for this item, so there is nothing to mark and the method
                    // returns once the lock is released.
                    bNeedToCheckStatus = true;
                    sMsg += " bNeedReturn";
                }
            }catch (Exception ex){
                myEx = ex;
            }
            _Locker[iItemId].Exit_Read();
            if (myEx != null)
            {
                CLogger.LogErr("Adds.MarkDirty " + sMsg, myEx);
                throw myEx;
            }
            if (bNeedToCheckStatus) return;
            if (bLineIdInCache)
            {
                sMsg += "Part II.";
                _Locker[iItemId].Enter_Write();
                try
                {
                    // Clearing bClean on the shared record makes every bucket that holds it fail
                    // the all-lines-clean check in Get.
                    CCache_xAdds L = (CCache_xAdds)_Data[iItemId][iLineId];
                    L.bClean = false;
                    L.iLineStatus = 0;
                }catch (Exception ex){
                    myEx = ex;
                }
                _Locker[iItemId].Exit_Write();
                if (myEx != null)
                {
                    CLogger.LogErr("Adds.MarkDirty " + sMsg, myEx);
                    throw myEx;
                }


            }
            // For example, a cached line dated the 3rd and marked dirty with the 5th leaves the
            // 3rd's bucket and joins the 5th's, so a Get for the 5th finds the dirty line and
            // reloads.
            if (bLineIdInCache && bNewValue && dtPrev.ToShortDateString()  != dtValue.ToShortDateString())
            {
                sMsg += "Part III.";
                _Locker[iItemId].Enter_Write();
                try
                {
                    sMsg += " *1*";
                    CCache_xAdds L = (CCache_xAdds)_Data[iItemId][iLineId]; 
                    Upd_Ix_dtDate(L, dtPrev, dtValue);
                    sMsg += " *2*";
                }
                catch (Exception ex)
                {
                    myEx = ex;
                }
                _Locker[iItemId].Exit_Write();
                if (myEx != null)
                {
                    CLogger.LogErr("Adds.MarkDirty " + sMsg, myEx);
                    throw myEx;
                }


            }
            // Placeholder for a line not yet cached: it carries the given ids and date, is marked
            // dirty, is stored in _Data if still absent, and is appended to the order bucket and
            // to the date bucket if those were clean; the date bucket's clean flag is checked
            // again under this lock.
            if (!bLineIdInCache && bNewValue && (bIx_dtDateInCache || bIx_OrderIdInCache))
            {
                sMsg += "Part IV.";
                _Locker[iItemId].Enter_Write();
                try
                {
                    if (_Data.ContainsKey(iItemId))
                    {
                        CCache_xAdds L = new CCache_xAdds();

                        L.iItemId = iItemId;
                        L.iLineId = iLineId;
                        L.dtValue = dtValue;
                        L.iOrderId = iOrderId;
                        L.iLineType = iLineType;
                        L.bClean = false;
                        if (bIx_dtDateInCache && _Ix_dtDate.ContainsKey(iItemId))
                        {
                            sMsg += " *1*";
                            if (_Ix_dtDate[iItemId].ContainsKey(dtValue) && _Ix_dtDate[iItemId][dtValue].bClean)
                            {
                                if (!_Data[iItemId].ContainsKey(iLineId))
                                    _Data[iItemId].Add(iLineId, L);
                                _Ix_dtDate[iItemId][dtValue].LinePoiters.Add(L);
                            }
                        }
                        if (bIx_OrderIdInCache)
                        {
                            sMsg += " *2*";
                            if (!_Data[iItemId].ContainsKey(iLineId))
                                _Data[iItemId].Add(iLineId, L);
                            _Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters.Add(L);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myEx = ex;
                }
                _Locker[iItemId].Exit_Write();
                if (myEx != null)
                {
                    CLogger.LogErr("Adds.MarkDirty " + sMsg, myEx);
                    throw myEx;
                }


            }
            else if (!bLineIdInCache && bIx_OrderIdInCache)
            {
                // Reached when no usable date was given but the order bucket was clean; the
                // placeholder goes into the order bucket only.
                _Locker[iItemId].Enter_Write();
                try
                {
                    if (_Data.ContainsKey(iItemId))
                    {
                        CCache_xAdds L = new CCache_xAdds();

                        L.iItemId = iItemId;
                        L.iLineId = iLineId;
                        L.dtValue = dtValue;
                        L.iOrderId = iOrderId;
                        L.iLineType = iLineType;
                        L.bClean = false;
                        if (bIx_OrderIdInCache)
                        {
                            sMsg += " *2*";
                            if (!_Data[iItemId].ContainsKey(iLineId))
                                _Data[iItemId].Add(iLineId, L);
                            _Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].LinePoiters.Add(L);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myEx = ex;
                }
                _Locker[iItemId].Exit_Write();
                if (myEx != null)
                {
                    CLogger.LogErr("Adds.MarkDirty q " + sMsg, myEx);
                    throw myEx;
                }


            }
        }
        #endregion
        #region Clean
        /// <summary>
        /// Merges the single-line query result: the first row, or null when no row came back, is
        /// handed to _Clean.
        /// </summary>
        private void Clean(Int16 iItemId, int iLineId, DataSet ds){
            try{
                if (ds.Tables[0].Rows.Count == 0)
                    _Clean(iItemId, iLineId, null);
                else{  
                    DataRow dr = ds.Tables[0].Rows[0];
                    _Clean(iItemId, iLineId, dr);
                }
            }catch (Exception ex){
                throw ex;
            }
        }
        /// <summary>
        /// Merges one day's rows, then creates that day's bucket if needed and marks it clean, so a
        /// day with no rows is cached as an empty, clean bucket.
        /// </summary>
        private void Clean(Int16 iItemId, DateTime dtDate, DataSet ds){
            try{
                if (!_Data.ContainsKey(iItemId))
                        CCache_Locker.AddItemKey(_ItemKeySync, ref _Data, iItemId, new Dictionary<Int32, bxAdds>());
           
                if(!_Ix_dtDate.ContainsKey(iItemId))
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_dtDate, iItemId, new Dictionary<DateTime,CCache_Index< bxAdds  > >());
                
                foreach (DataRow dr in ds.Tables[0].Rows)
                    _Clean(iItemId, Convert.ToInt32(dr["iLineId"]), dr);

                if (!_Ix_dtDate[iItemId].ContainsKey(dtDate))
                   _Ix_dtDate[iItemId].Add(dtDate, new CCache_Index<bxAdds>());
               
                _Ix_dtDate[iItemId][dtDate].bClean = true;

            }catch (Exception ex){
                throw ex;
            }
        }
        /// <summary>
        /// Merges the rows of a date range, then creates and marks clean one bucket for every day
        /// from dtStart to dtEnd inclusive, one day at a time; with dtStart the 10th and dtEnd the
        /// 12th, the 10th, 11th and 12th are marked. Rows dated outside the range still reach their
        /// own buckets through _Clean, but those buckets are not marked clean here.
        /// </summary>
        private void Clean(Int16 iItemId, DateTime dtStart, DateTime dtEnd, DataSet ds)
        {
            try
            {
                if (!_Data.ContainsKey(iItemId))
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Data, iItemId, new Dictionary<Int32, bxAdds>());

                if (!_Ix_dtDate.ContainsKey(iItemId))
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_dtDate, iItemId, new Dictionary<DateTime, CCache_Index<bxAdds>>());

                foreach (DataRow dr in ds.Tables[0].Rows)
                    _Clean(iItemId, Convert.ToInt32(dr["iLineId"]), dr);

                for (DateTime dtDate = dtStart; dtDate <= dtEnd; dtDate= dtDate.AddDays(1))
                {
                        if (!_Ix_dtDate[iItemId].ContainsKey(dtDate))
                            _Ix_dtDate[iItemId].Add(dtDate, new CCache_Index<bxAdds>());

                        _Ix_dtDate[iItemId][dtDate].bClean = true;
                }               
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Creates the order bucket before merging, so an order with no rows still ends up as an
        /// empty, clean bucket.
        /// </summary>
        private void Clean(Int16 iItemId,  Int32 iOrderId, Int16 iLineType, DataSet ds){
            try{
                if(!_Ix_OrderId.ContainsKey(iItemId ))
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_OrderId, iItemId, new Dictionary<COrderKeyLight, CCache_Index<bxAdds>>());
                if (!_Ix_OrderId[iItemId].ContainsKey(OrderKey(iLineType, iOrderId)))
                    _Ix_OrderId[iItemId].Add(OrderKey(iLineType, iOrderId), new CCache_Index<bxAdds>());
                foreach (DataRow dr in ds.Tables[0].Rows)
                    _Clean(iItemId, Convert.ToInt32(dr["iLineId"]), dr);

                _Ix_OrderId[iItemId][OrderKey(iLineType, iOrderId)].bClean = true;
            }catch (Exception ex){
                throw ex;
            }
        }

        #region _Clean
        /// <summary>
        /// Inserts or updates one line record and keeps both indexes in step with its date, order
        /// id and line type. An existing record is updated in place, so every list that already
        /// references it sees the new values; a new record starts with today's date and order id 0
        /// and is added to _Data before it is filled.
        /// </summary>
        private void _Clean(Int16 iItemId, int iLineId, DataRow dr){
            try{
                CCache_xAdds L = null;
                DateTime dtDate;
                DateTime dtPrevDate = Convert.ToDateTime("2001-01-01");
                bool bLineIdInCache = false;
                Int32 iPrevOrderId = 0;
                Int16 iPrevLineType = 0;
                
                if (!_Data.ContainsKey(iItemId))
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Data, iItemId, new Dictionary<int, bxAdds>());

                if (_Data[iItemId].ContainsKey(iLineId)){
                    L = (CCache_xAdds) _Data[iItemId][iLineId];
                    dtPrevDate = L.dtValue.Date ;
                    iPrevOrderId = L.iOrderId;
                    iPrevLineType = L.iLineType;
                    bLineIdInCache = true;
                }
                else{
                    L = new CCache_xAdds();
                    L.iItemId = iItemId;
                    L.iLineId = iLineId;
                    L.iOrderId = 0;
                    L.iLineStatus = 0;
                    L.dtValue = DateTime.Today ;

                    _Data[iItemId].Add(iLineId, L);
                }

                Clean(ref L, dr);

                // Buckets for the record's current date and order key are created if missing but
                // not marked clean here; that is left to the calling Clean overload.
                dtDate = L.dtValue.Date;

                if (!_Ix_dtDate.ContainsKey(iItemId))
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_dtDate, iItemId, new Dictionary<DateTime, CCache_Index< bxAdds  > >());
                
                if (!_Ix_dtDate[iItemId].ContainsKey(dtDate))
                    _Ix_dtDate[iItemId].Add(dtDate, new CCache_Index<bxAdds>());
                
                if (!_Ix_OrderId.ContainsKey(iItemId ))
                    CCache_Locker.AddItemKey(_ItemKeySync, ref _Ix_OrderId, iItemId, new Dictionary<COrderKeyLight,CCache_Index< bxAdds >> ());
               
                if (!_Ix_OrderId[iItemId].ContainsKey(OrderKey(L.iLineType, L.iOrderId)))
                    _Ix_OrderId[iItemId].Add(OrderKey(L.iLineType, L.iOrderId), new CCache_Index<bxAdds>());

                // A known line whose date changed is moved between date buckets; a new line is
                // appended to its date bucket unless already there. A known line with an unchanged
                // date stays where it is.
                if (bLineIdInCache && dtPrevDate != dtDate)
                    Upd_Ix_dtDate(L, dtPrevDate, dtDate );
                else if (!bLineIdInCache && !_Ix_dtDate[iItemId][dtDate].LinePoiters.Contains(L))
                    _Ix_dtDate[iItemId][dtDate].LinePoiters.Add(L);
 
                // A line whose order or type changes is removed from its old order bucket.
                if (bLineIdInCache && (iPrevOrderId != L.iOrderId || iPrevLineType != L.iLineType)
                    && _Ix_OrderId[iItemId].ContainsKey(OrderKey(iPrevLineType, iPrevOrderId)))
                    _Ix_OrderId[iItemId][OrderKey(iPrevLineType, iPrevOrderId)].LinePoiters.Remove(L);
                // Ensures the record is in its current order bucket, for new lines and for lines
                // just taken off their old order.
                if(!_Ix_OrderId[iItemId][OrderKey(L.iLineType, L.iOrderId)].LinePoiters.Contains(L))
                    _Ix_OrderId[iItemId][OrderKey(L.iLineType, L.iOrderId)].LinePoiters.Add(L);
            }catch (Exception ex){
                throw ex;
            }
        }
        /// <summary>
        /// Copies the row's values into the record through Fill and marks it clean; the same
        /// instance stays referenced by _Data and the indexes.
        /// </summary>
        private void Clean(ref CCache_xAdds L, DataRow dr){
            L.Fill(dr);
            L.bClean = true;
        }
        #endregion
        #endregion
        #region Copy
        /// <summary>
        /// Each record handed to callers is a new xAdds built from the cached one, so callers hold
        /// objects separate from the instances in the cache.
        /// </summary>
        private bxAdds Copy(bxAdds ToCopy){
            return new xAdds(ToCopy);
        }
        private List<bxAdds> Copy(List <bxAdds > lstToCopy){
            List<bxAdds> Res = new List<bxAdds>();
            foreach(bxAdds irec in lstToCopy)
                Res.Add(new xAdds(irec));
            
            return Res;
        }
        #endregion
        #region Update caching indexing
        /// <summary>
        /// Moves a record between date buckets: the first entry in the old day's list with the same
        /// line id is removed (matched by id, not by reference), then the record is appended to the
        /// new day's bucket, which is created if missing. Does nothing when the item has no date
        /// index.
        /// </summary>
        private void Upd_Ix_dtDate(CCache_xAdds L, DateTime dtPrev, DateTime dtDate){ 
            try{
                if (_Ix_dtDate.ContainsKey(L.iItemId))
                {
                    // -1 means no match yet; the loop condition stops the scan at the first match.
                    Int32 iDel = -1;
                    if (_Ix_dtDate[L.iItemId].ContainsKey(dtPrev))
               
                        for (int i = 0; i < _Ix_dtDate[L.iItemId][dtPrev].LinePoiters.Count && iDel == -1; i++)
                            if (_Ix_dtDate[L.iItemId][dtPrev].LinePoiters[i].iLineId == L.iLineId)
                                iDel = i;
                    if (iDel >  -1)
                        _Ix_dtDate[L.iItemId][dtPrev].LinePoiters.RemoveAt(iDel);
                    if (!_Ix_dtDate[L.iItemId].ContainsKey(dtDate))
                       _Ix_dtDate[L.iItemId].Add(dtDate, new CCache_Index<bxAdds>());
                    if (!_Ix_dtDate[L.iItemId][dtDate].LinePoiters.Contains(L ))
                        _Ix_dtDate[L.iItemId][dtDate].LinePoiters.Add(L);
                 
                }
            }catch (Exception ex){
                throw ex;
            }
        }


        /// <summary>
        /// Builds the composite key for _Ix_OrderId from order id and line type, casting the type
        /// to eOrderLineType_t. A fresh key is made on every call, so every lookup depends on how
        /// COrderKeyLight compares keys.
        /// </summary>
        public COrderKeyLight OrderKey(Int16 iLineType, Int32 iOrderId){
            return new COrderKeyLight(iOrderId  , (eOrderLineType_t) iLineType);
        }
        #endregion
    }
}
