/*
 * Holds one activity line's time cells and answers whether a time range on it is free, mapping
 * times to cells through the shared CMatrix_Params.
 */
using EldeTro;
using System;
using System.Collections.Generic;

namespace GalvaRix.ActivitiesBoard
{
    public class CMatrixLine
    {
        public List<CMatrixCell> Cells = new List<CMatrixCell>();
        public short iActivityItemId;
        public short iActivityId;
        public short iIndex;
        public bool bIsOnGame;
        public DateTime dtAlgorithm;
        private CMatrix_Params _GParams;    //the parameters of the matrix
        public CMatrixLine(CMatrix_Params a_GParams)
        {
            _GParams = a_GParams;
        }

        public bool Free(DateTime dtStart, int iDuration)
        {
            DateTime dtEnd = dtStart.AddMinutes(iDuration);
            return Free(dtStart, dtEnd);
        }

        /// <summary>
        /// Any time that maps outside the cells counts as busy. The last check covers an unaligned
        /// start: with 15-minute cells, 9:10 to 9:40 steps only through 9:10 and 9:25, missing the
        /// 9:30 cell, which the tick just before 9:40 reaches.
        /// </summary>
        public bool Free(DateTime dtStart, DateTime dtEnd)
        {
            bool bReturns = true;
            DateTime dt = dtStart;
            while (bReturns && dt < dtEnd)
            {
                try
                {
                    bReturns = Cells[_GParams.CellIndex(dt)].bFree;
                }
                catch { bReturns = false; }
                dt = dt.AddMinutes(_GParams.iActivityInterval);
            }
            if (bReturns && dtStart < dtEnd)
            {
                try
                {
                    bReturns = Cells[_GParams.CellIndex(dtEnd.AddTicks(-1))].bFree;
                }
                catch { bReturns = false; }
            }
            return bReturns;
        }

        public CMatrixCell this[DateTime dt]
        {
            // Returns null for a time outside the cells instead of throwing.
            get{
                try
                {
                    return Cells[_GParams.CellIndex(dt)];
                }
                catch { }
                return null;
            }
        }
    }
}
