/*
 * Reads worker schedule rows for an item and date range and copies them into plain line objects,
 * adding each worker's name from the parent item's service workers. Both Get overloads reset the
 * cached item and workers when the item id changes, then call Fill, which clears and refills the
 * single _lstLines list. Callers therefore get the same list instance every time, and the next Get
 * overwrites it.
 */
using System;
using System.Collections.Generic;
using EldeTro;
using EldeTro.Cache;
using RalteRia.Data.Cache;

namespace GalvaRix.Reports
    {
    /// <summary>
    /// A utility class for reading worker schedulers and converting them to a simple class that can be serialized
    /// </summary>
    public class CRptWorkersScheduler
        {
        private BCDBInterface _DBInterface;
        private short _iItemId;
        bxItemx _Item;
        /// <summary>
        /// Shared across calls; Fill clears it before loading.
        /// </summary>
        List<CRptWorkersScheduler_Line> _lstLines = new List<CRptWorkersScheduler_Line>();
        private Dictionary<short, bxServiceWorkers> __dicServiceWorkers;
        public CRptWorkersScheduler(BCDBInterface DBInterface)
            {            
            _DBInterface = DBInterface;
            }
        public List<CRptWorkersScheduler_Line> Get(short iItemId, DateTime dtStart, DateTime dtEnd)
            {
            if (iItemId != _iItemId) { _Item = null; __dicServiceWorkers = null; }
            _iItemId = iItemId;
            // This overload always queries with worker id 0.
            short iWorkerId = 0;
            if (!Fill(iItemId, iWorkerId, dtStart, dtEnd, 0)) return null;

            return _lstLines;
            }
        public List<CRptWorkersScheduler_Line> Get(short iItemId, short iWorkerId, DateTime dtStart, DateTime dtEnd)
            {
            if (iItemId != _iItemId) { _Item = null; __dicServiceWorkers = null; }
            _iItemId = iItemId;
            if (!Fill(iItemId, iWorkerId, dtStart, dtEnd, 0)) return null;
            return _lstLines;
            }
        /// <summary>
        /// Any exception, including a worker id missing from dicServiceWorkers, makes Fill return
        /// false and Get return null. Lines added before the failure stay in _lstLines.
        /// </summary>
        bool Fill(short iItemId, short iWorkerId, DateTime dtStart, DateTime dtEnd, int iAddsLineId)
            {
            bool Result = true;
            try
                {
                _lstLines.Clear();
                foreach (bxWorkersScheduler o in _DBInterface.WorkersScheduler(iItemId, iWorkerId, dtStart, dtEnd))
                    {
                    CRptWorkersScheduler_Line l = new CRptWorkersScheduler_Line();
                    _lstLines.Add(l);
                    l.iItemId = o.iItemId;
                    l.iLineId = o.iLineId;
                    l.dtStart = o.dtStart;
                    l.dtEnd = o.dtEnd;
                    l.iWorkerId = o.iWorkerId;
                    // Rows with a worker id of 0 or below keep a null name and do not trigger
                    // loading of the worker cache.
                    if (l.iWorkerId > 0)
                        {
                        // The first access loads Item and then the service workers of its parent
                        // item.
                        bxServiceWorkers w = dicServiceWorkers[l.iWorkerId];
                        l.sName = w.sName;
                        }
                    }
                }
            catch (Exception)
                {
                Result = false;
                }
            return Result;
            }
        /// <summary>
        /// Loaded from the _iItemId set by Get and then cached. Get clears the cache when it is
        /// called with a different item id.
        /// </summary>
        bxItemx Item
            {
            get
                {
                if (_Item == null)
                    {
                    _Item = _DBInterface.Item(_iItemId);
                    }
                return _Item;
                }
            }
        /// <summary>
        /// Cached on first use and keyed by the parent item's id. Get clears the cache when
        /// _iItemId changes.
        /// </summary>
        Dictionary<short, bxServiceWorkers> dicServiceWorkers
            {
            get
                {
                if (__dicServiceWorkers == null)
                    {
                    __dicServiceWorkers = _DBInterface.ServiceWorkers(Item.iParentItemId);
                    }
                return __dicServiceWorkers;
                }
            }
        }
    /// <summary>
    /// Serializable copy of one schedule row; sName is null when the row has no worker.
    /// </summary>
    public class CRptWorkersScheduler_Line
        {
        public short iItemId;
        public int iLineId;
        public short iWorkerId;
        public string sName;
        public DateTime dtStart;
        public DateTime dtEnd;
        }
    }
