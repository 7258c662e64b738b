/*
 * Caches reservation sub-lines by item, then by reservation line, loading them from the database
 * through BCDBInterface on first use or after MarkDirty. Each reservation line is a node with a
 * bClean flag and a dictionary keyed by sLineKey. Every access takes the item's reader/writer lock
 * from _Locker. Database reads run outside that lock, and Clean applies their rows under the write
 * lock. Callers always get copies built by Copy, and entries with iValue 0 stay in the node but
 * are left out of the list Get.
 */
using EldeTro;
using EldeTro.Cache;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace GalvaRix.Cache
{
    public class CCache_ResLinesLines : BCCache_ResLinesLines
    {
        /// <summary>
        /// Source of the DataSets used to rebuild a reservation line; only the two Get methods
        /// query it.
        /// </summary>
        BCDBInterface _DBInterface;
        public CCache_ResLinesLines(BCDBInterface a_DBInterface) { _DBInterface = a_DBInterface; }

        /// <summary>
        /// Drops every cached reservation line of one item under the item's write lock, so the next
        /// Get reloads from the database. An exception is captured and rethrown only after
        /// Exit_Write, so the lock is not left held; an item with no data is a no-op.
        /// </summary>
        public override void Clear(short iItemId)
        {
            Exception WhatErr = null;
            base.LockerAdd(iItemId, ref _Locker);
            this._Locker[iItemId].Enter_Write();
            try
            {
                if (this._Data.ContainsKey(iItemId))
                {
                    (this._Data[iItemId]).Clear();
                }
            }
            catch (Exception ex) { WhatErr = ex; }
            this._Locker[iItemId].Exit_Write();
            if (WhatErr != null) throw WhatErr;

        }

        /// <summary>
        /// Key of an entry inside a node: the type and the id joined by a tilde, so line type 3 and
        /// id 17 give "3~17". Get and _Clean must build keys the same way for lookups to hit.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails", Justification = "<Pending>")]
        string sLineKey(short iLineType, int iLineId){return string.Format( "{0}~{1}",iLineType, iLineId); }
        /// <summary>
        /// Returns a copy of one sub-line, or null if any step threw. A missing or dirty node is
        /// reloaded from the database first. If the key is still absent, a placeholder with iValue
        /// 0 is stored and returned, so an unknown line yields a zero-valued object rather than
        /// null.
        /// </summary>
        public override bxResLinesLines Get(short iItemId, int iReservationLineId, short iLineType, int iLineId)
        {
            bool OK = true;
            bool bItemLinesExists = false;
            bool bItemLinesClean = false;
            bxResLinesLines lOut = null;

            string sKey = sLineKey(iLineType, iLineId);

            base.LockerAdd(iItemId, ref _Locker);
            this._Locker[iItemId].Enter_Read("ResLinesLines.1");
            try
            {
                if (this._Data.ContainsKey(iItemId))
                {
                    // bItemLinesExists means the node is present and clean; a dirty node is
                    // treated like a missing one and reloaded below.
                    if (((this._Data[iItemId]).ContainsKey(iReservationLineId)) && ((this._Data[iItemId])[iReservationLineId].bClean)) bItemLinesExists = true;
                 // bItemLinesClean is set when the clean node lacks this key, meaning the last
                 // load had no positive row for it.
                 if(bItemLinesExists &&  ! (this._Data[iItemId])[iReservationLineId].lst.ContainsKey(sKey))
                        bItemLinesClean = true;
                    if ((bItemLinesExists) && (!bItemLinesClean))
                        lOut = Copy((this._Data[iItemId])[iReservationLineId].lst[sKey]);
                }
            }
            catch { OK = false; }

            this._Locker[iItemId].Exit_Read();
            if (lOut != null) return lOut;

            // A clean node without the entry only needs a placeholder. The key is checked again
            // under the write lock because another caller may have added it between Exit_Read and
            // Enter_Write.
            if (OK && bItemLinesExists && bItemLinesClean)
            {
                this._Locker[iItemId].Enter_Write();
                try
                {
                    if (!(this._Data[iItemId])[iReservationLineId].lst.ContainsKey(sKey))
                    {
                        bxResLinesLines L = new xResLinesLines();
                        L.iItemId = iItemId;
                        L.iReservationLineId = iReservationLineId;
                        L.iLineType = iLineType;
                        L.iLineId = iLineId;
                        L.iValue = 0;
                        L.sValue = L.sValue2 = "";
                        (this._Data[iItemId])[iReservationLineId].lst.Add(sKey, L);
                    }
                }
                catch { OK = false; }
                this._Locker[iItemId].Exit_Write();
            }
            else if (OK && !bItemLinesExists)
            {
                // The query runs before the write lock is taken, so the lock is not held during
                // database I/O; if two callers race here, each Clean resets and refills the same
                // node from its rows.
                DataSet ds = _DBInterface.dsResLinesLines(iItemId, iReservationLineId);

                this._Locker[iItemId].Enter_Write();
                try
                {
                    // Clean rebuilds the node and marks it clean; the placeholder that follows
                    // covers a key with no positive row in the result.
                    Clean(iItemId, iReservationLineId, ds);
                    if (!(this._Data[iItemId])[iReservationLineId].lst.ContainsKey(sKey))
                    {
                        bxResLinesLines L = new xResLinesLines();
                        L.iItemId = iItemId;
                        L.iReservationLineId = iReservationLineId;
                        L.iLineType = iLineType;  //'PK #1
                        L.iLineId = iLineId;      //'PK #2
                        L.iValue = 0;
                        (this._Data[iItemId])[iReservationLineId].lst.Add(sKey, L);
                    }
                }
                catch { OK = false; }
                this._Locker[iItemId].Exit_Write();
            }
            // Re-reads under a fresh read lock and copies. If the entry is missing at this point
            // the indexer throws, OK turns false and null is returned.
            if (OK)
            {
                this._Locker[iItemId].Enter_Read("ResLinesLines.2");
                try
                {
                    lOut = Copy((this._Data[iItemId])[iReservationLineId].lst[sKey]);
                }
                catch { OK = false; }
                this._Locker[iItemId].Exit_Read();
            }

            if (!OK) return null;

            return lOut;
        }
        /// <summary>
        /// Returns copies of the cached lines of one type whose iValue is above 0, reloading a
        /// missing or dirty node first. A clean node with no matches gives an empty list; null
        /// means an exception was caught along the way.
        /// </summary>
        public override List<bxResLinesLines> Get(short iItemId, int iReservationLineId, short iLineType)
        {
            bool OK = true;
            bool bItemLinesExists = false;
            List<bxResLinesLines> lOut = null;

            base.LockerAdd(iItemId, ref _Locker);
            this._Locker[iItemId].Enter_Read("ResLinesLines.3");
            try
            {
                if (this._Data.ContainsKey(iItemId) && (this._Data[iItemId].ContainsKey(iReservationLineId)) && ((this._Data[iItemId])[iReservationLineId].bClean))
                {
                    bItemLinesExists = true;
                    lOut = _RetVal(iItemId, iReservationLineId, iLineType);
                }
            }
            catch { OK = false; }

            this._Locker[iItemId].Exit_Read();
            if (lOut != null) return lOut;

            if (OK && !bItemLinesExists)
            {
                DataSet ds = _DBInterface.dsResLinesLines(iItemId, iReservationLineId);

                this._Locker[iItemId].Enter_Write();
                try
                {
                    Clean(iItemId, iReservationLineId, ds);
                }
                catch { OK = false; }
                this._Locker[iItemId].Exit_Write();
            }
            if (OK)
            {
                this._Locker[iItemId].Enter_Read("ResLinesLines.4");
                try
                {
                    lOut = _RetVal(iItemId, iReservationLineId, iLineType);
                }
                catch { OK = false; }
                this._Locker[iItemId].Exit_Read();
            }

            if (!OK) return null;

            return lOut;
        }
        /// <summary>
        /// Filters by line type and positive iValue, so placeholders and lines zeroed by Clean are
        /// excluded. The caller must hold at least the item's read lock.
        /// </summary>
        private List<bxResLinesLines> _RetVal(short iItemId, int iReservationLineId, short iLineType)
        {
            return Copy((this._Data[iItemId])[iReservationLineId].lst.Values.Where(item => ((item.iLineType == iLineType) && (item.iValue > 0))).ToList<bxResLinesLines>());
        }
        /// <summary>
        /// Flags a cached reservation line dirty so the next Get reloads it; does nothing when
        /// _bTrustCache is false or the line is not cached. Existence is checked under the read
        /// lock and the flag is set under the write lock, and each exception is rethrown only after
        /// its lock is released.
        /// </summary>
        public override void MarkDirty(short iItemId, int iReservationLineId)
        {
            if (!_bTrustCache)
                return;
            bool bOK = false; Exception err = null;
            base.LockerAdd(iItemId, ref _Locker);
            this._Locker[iItemId].Enter_Read("ResLinesLines.5");
            try
            { bOK = this._Data.ContainsKey(iItemId) && (this._Data[iItemId].ContainsKey(iReservationLineId)); }
            catch (Exception ex) { err = ex; }
            this._Locker[iItemId].Exit_Read();
            if (err != null) throw err;

            if (bOK)
            {
                this._Locker[iItemId].Enter_Write();
                try
                {
                    this._Data[iItemId][iReservationLineId].bClean = false;
                }
                catch (Exception ex) { err = ex; }
                this._Locker[iItemId].Exit_Write();
                if (err != null) throw err;
            }

        }

        /// <summary>
        /// Rebuilds one reservation line from the first table of ds; the caller must hold the
        /// item's write lock, as both Get methods do. Existing entries are kept, but their iValue
        /// is reset to 0 first, so a line the query no longer returns drops out of list results.
        /// Rows whose iValue is null or not above 0 are skipped. The node is created even for an
        /// empty table and is then flagged clean.
        /// </summary>
        public override void Clean(short iItemId, int iReservationLineId, DataSet ds)
        {
            try
            {
                // A new item key changes _Data itself, which no single item's lock covers, so it
                // is added through CCache_Locker.AddItemKey with _ItemKeySync.
                if (!_Data.ContainsKey(iItemId)) CCache_Locker.AddItemKey(_ItemKeySync, ref this._Data, iItemId, new Dictionary<int, CCache_Node<string, bxResLinesLines>>());

                if (((this._Data[iItemId]).ContainsKey(iReservationLineId)))
                {
                    foreach (bxResLinesLines L1 in (this._Data[iItemId])[iReservationLineId].lst.Values)
                    {
                        L1.iValue = 0;
                    }
                }

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    short iLineType = Convert.ToInt16(dr["iLineType"]);
                    int iLineId = Convert.ToInt32(dr["iLineId"]);
                    if (!dr.IsNull("iValue") && Convert.ToInt32(dr["iValue"]) > 0)
                        _Clean(iItemId, iReservationLineId, iLineType, iLineId, dr);
                }

                // Ensures a node exists when no row passed the filter, so it can be flagged clean
                // and found by Get.
                if(! (this._Data[iItemId]).ContainsKey(iReservationLineId))
                    this._Data[iItemId].Add(iReservationLineId, new CCache_Node<string, bxResLinesLines>());

                this._Data[iItemId][iReservationLineId].bClean = true;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Finds the entry for a row's key, adding a blank one first if absent, then overwrites its
        /// fields from the row in place. Copies handed out earlier are separate objects and do not
        /// change.
        /// </summary>
        private void _Clean(short iItemId, int iReservationLineId, short iLineType, int iLineId, DataRow dr)
        {
            try
            {
                bxResLinesLines L = null;
                string sKey = sLineKey(iLineType, iLineId);
                if (! (this._Data[iItemId]).ContainsKey(iReservationLineId))
                    this._Data[iItemId].Add(iReservationLineId, new CCache_Node<string, bxResLinesLines>());
                if (((this._Data[iItemId])[iReservationLineId].lst.ContainsKey(sKey)))
                {
                    L = (this._Data[iItemId])[iReservationLineId].lst[sKey];
                }
                else
                {
                    L = new xResLinesLines();
                    L.iItemId = iItemId;
                    L.iLineType = iLineType;
                    L.iLineId = iLineId;
                    L.iValue = 0;
                    L.sValue = L.sValue2 = "";
                    (this._Data[iItemId])[iReservationLineId].lst.Add(sKey, L);
                }
                Clean(ref L, dr);
            }
            catch (Exception ex) { throw ex; }

        }

        /// <summary>
        /// Copies the columns of dr onto L. Null columns get defaults: false, 0, an empty string,
        /// or 2001-01-01 for dtCouponRecieved. iItemId, iReservationLineId, iLineType and iLineId
        /// are read without a null check. A null dr leaves L unchanged.
        /// </summary>
        private void Clean(ref bxResLinesLines L, DataRow dr)
        {
            try
            {
                if (dr != null)
                {
                    L.iItemId = Convert.ToInt16(dr["iItemId"]);
                    L.iReservationLineId     = Convert.ToInt32(dr["iReservationLineId"    ]);
                    L.iLineType		        =Convert.ToInt16(dr["iLineType"		        ]);
                    L.iLineId			    =Convert.ToInt32(dr["iLineId"			    ]);
                    L.bCouponRecieved	    = ((!dr.IsNull("bCouponRecieved")) && (Convert.ToBoolean(dr["bCouponRecieved"])));
                    L.dtCouponRecieved      = dr.IsNull("dtCouponRecieved"      ) ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtCouponRecieved"      ]);
                    L.iCouponInvoiceId      = dr.IsNull("iCouponInvoiceId"      ) ? Convert.ToInt32(0)               : Convert.ToInt32(dr["iCouponInvoiceId"    ]  );
                    L.iCouponItemId         = dr.IsNull("iCouponItemId"         ) ? Convert.ToInt16(0)               : Convert.ToInt16(dr["iCouponItemId"       ]  );
                    L.iCouponRecievedBy     = dr.IsNull("iCouponRecievedBy"     ) ? Convert.ToInt32(0)               : Convert.ToInt32(dr["iCouponRecievedBy"   ]  );
                    L.iValue                = dr.IsNull("iValue"                ) ? 0                                : Convert.ToInt32(dr["iValue"]);
                    L.sValue                = dr.IsNull("sValue"                 ) ? ""                              : dr["sValue"               ].ToString();
                    L.sValue2               = dr.IsNull("sValue2"                 ) ? ""                             : dr["sValue2"              ].ToString();
                }
            }
            catch (Exception ex) { throw ex; }

        }
        /// <summary>
        /// Callers receive new xResLinesLines objects built from the cached ones, so they never
        /// hold the cached instance itself.
        /// </summary>
        private bxResLinesLines Copy(bxResLinesLines ToCopy)
        {
            return new xResLinesLines(ToCopy);
        }
        /// <summary>
        /// Same per element for lists; an empty input gives a new empty list.
        /// </summary>
        private List<bxResLinesLines> Copy(List<bxResLinesLines> lstToCopy)
        {
            List<bxResLinesLines> lstRet = new List<bxResLinesLines>();
            foreach (bxResLinesLines item in lstToCopy)
            {
                lstRet.Add(new xResLinesLines(item));
            }
            return lstRet;
        }
    }

    /// <summary>
    /// bxtblJoins plus a bClean flag, matching the clean/dirty convention of the nodes above.
    /// </summary>
    public class CCache_xtblJoins : bxtblJoins
    {
        public bool bClean;
    }
}
