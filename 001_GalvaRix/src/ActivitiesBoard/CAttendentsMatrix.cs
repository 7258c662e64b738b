/*
 * Tracks, for each attendent id, one row of time cells for a day, marking whether the attendent is
 * present and whether already scheduled; a cell is free only when present and not scheduled.
 * Attendents must be added before AddWorkersSchedular, which marks every cell absent and then
 * marks present only the ranges in the schedule nodes. SetOcc marks scheduled cells, IsFree checks
 * them, and GetFreeAttendent picks the first attendent free across a range. Cells is a scratch
 * reference that most methods repoint at one attendent's row before use.
 */
using EldeTro;
using System;
using System.Collections.Generic;

namespace GalvaRix.ActivitiesBoard
{
    public class CAttendentsMatrixCell
    {
        public bool bIsSched = false;    //is schedular for some activity line
        public bool bIsPresent;          //may be : sick, vacation or reserved
        public bool bFree { get { return bIsPresent && !bIsSched; } }
    }
    
    public class CAttendentsMatrix
    {
        public CMatrix_Params _Params;    //the parameters of the matrix
        private List<CAttendentsMatrixCell> Cells;
        public Dictionary<int, List<CAttendentsMatrixCell>> Attendents = new Dictionary<int, List<CAttendentsMatrixCell>>();

        public CAttendentsMatrix(CMatrix_Params a_Params)
        {
            _Params = a_Params;
        }

        public void AddAttendent(int iAttendentId)
        {
            if (!Attendents.ContainsKey(iAttendentId))
            {
                Attendents.Add(iAttendentId, new List<CAttendentsMatrixCell>());
                Cells = Attendents[iAttendentId];
                // Row length is the cell index of the working-hours end: hours 8 to 20 with
                // 15-minute cells give 720 / 15 = 48 cells, each starting present and unscheduled.
                // An id already added is left unchanged, so its marks survive.
                for (int i = 0; i < _Params.CellIndex(_Params.dtWorkingHoursEnd); i++)
                {
                    CAttendentsMatrixCell cell = new CAttendentsMatrixCell();
                    cell.bIsPresent = true;
                    Cells.Add(cell);
                }
            }
        }

        public void AddAttendents(List<int> lst)
        {
            foreach (int i in lst)
            {//worker work for any line according to the "workers schedular", if not presented in the list => Not working in the Salon.
                AddAttendent(i);
            }
        }

        /// <summary>
        /// Only presence is reset here; scheduled marks from SetOcc survive. Nodes for ids never
        /// added are skipped, because SetIsPresent swallows the failed lookup.
        /// </summary>
        public void AddWorkersSchedular(List<WorkerScheduleNode> lstWorkerScheduleNodes)
        {
            //Clean any indication of occupation
            foreach (List<CAttendentsMatrixCell> a in Attendents.Values)
            {
                foreach (CAttendentsMatrixCell m in a) { m.bIsPresent = false; }
            }

            //Update the matrix according to this workerseducular
            foreach (WorkerScheduleNode WSN in lstWorkerScheduleNodes)
            {
                SetIsPresent(WSN.iWorkerId, WSN.dtStart, WSN.dtEnd);
            }
        }

        /// <summary>
        /// Ids of zero or less are ignored, and an unknown id is first added with all cells
        /// present. A time outside the row gives an out-of-range list index, which throws because
        /// nothing here catches it.
        /// </summary>
        public void SetOcc(int iAttendentId, DateTime dt)
        {
            if (iAttendentId > 0)
            {
                if (!Attendents.ContainsKey(iAttendentId)) { AddAttendent(iAttendentId); }
                Cells = Attendents[iAttendentId];
                Cells[_Params.CellIndex(dt)].bIsSched = true;
            }
        }

        public void SetOcc(int iAttendentId, DateTime dtStart, DateTime dtEnd)
        {
            if (iAttendentId > 0)
            {
                // Marks one cell per interval step from dtStart while before dtEnd: 9:00 to 10:00
                // with 15-minute cells marks 9:00, 9:15, 9:30 and 9:45.
                for (DateTime dt = dtStart; dt < dtEnd; dt = dt.AddMinutes(_Params.iActivityInterval)) { SetOcc(iAttendentId, dt); }
            }
        }

        public void SetIsPresent(int iAttendentId, DateTime dt)
        {
            if (iAttendentId > 0)
            {
                // An unknown id or a time outside the row is swallowed here, leaving the matrix
                // unchanged.
                try
                {
                    Cells = Attendents[iAttendentId];
                    Cells[_Params.CellIndex(dt)].bIsPresent = true;
                }
                catch { }
            }
        }

        public void SetIsPresent(int iAttendentId, DateTime dtStart, DateTime dtEnd)
        {
            if (iAttendentId > 0)
            {
                for (DateTime dt = dtStart; dt < dtEnd; dt = dt.AddMinutes(_Params.iActivityInterval)) { SetIsPresent(iAttendentId, dt); }
            }
        }

        /// <summary>
        /// Throws for an id never added or for a time outside the row.
        /// </summary>
        public bool IsFree(int iAttendentId, DateTime dt)
        {
            return Attendents[iAttendentId][_Params.CellIndex(dt)].bFree;
        }

        public bool IsFree(int iAttendentId, DateTime dtStart, DateTime dtEnd)
        {
            // Stops at the first cell that is not free; an empty range, where dtStart is not
            // before dtEnd, reports free.
            bool bReturns = true;
            List<CAttendentsMatrixCell> DS = Attendents[iAttendentId];
            for (DateTime dt = dtStart; bReturns && dt < dtEnd; dt = dt.AddMinutes(_Params.iActivityInterval)) { bReturns = DS[_Params.CellIndex(dt)].bFree; }
            return bReturns;
        }

        /// <summary>
        /// Checks attendents in the dictionary's enumeration order and returns the first id free
        /// for the whole range, cast to short; 0 means none is free.
        /// </summary>
        public short GetFreeAttendent(DateTime dtStart, DateTime dtEnd)
        {
            short iReturns = 0;
            foreach (int key in Attendents.Keys)
            {
                short iwIndex = (short)key;
                if (IsFree(iwIndex, dtStart, dtEnd)) { return iwIndex; }
            }
            return iReturns;
        }
    }
}
