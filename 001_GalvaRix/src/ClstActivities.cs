/*
 * Loads, saves and serialises the activity lines that belong to one item and adds line, and checks
 * whether the list fits before saving. For a check, CActivitiesMgr.GetLstActivities_GroupBy first
 * expands each valid line into interval slots per activity. A date-sorted CdtLinkedList sums the
 * quantities of slots that share a start time. Back-to-back slots with equal quantity are then
 * merged into new lines. ClstActivities.bVacancy passes each merged line to the vacancy engine
 * with the list's own adds line as the one to ignore, so the list is judged by its combined load.
 */
using EldeTro;
using System;
using System.Data;
using System.Collections.Generic;

namespace GalvaRix
{
    using GalvaRix.Invoice;

    /// <summary>
    /// Every method casts the entries of lst to CActivityLine, so only that subclass can be stored
    /// there.
    /// </summary>
    public class ClstActivities : BClstActivities
    {
        public ClstActivities(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
            lst = new List<BCActivityLine>();
        }

        /// <summary>
        /// Saves the lines in list order. The first line gets index -1 and the others their
        /// position, so indexes run -1, 1, 2, ... and 0 is never used. Any exception returns false,
        /// and lines saved before it stay saved. A line left unsaved by its vacancy check makes the
        /// result false; the other lines are still saved.
        /// </summary>
        public override bool InsUpd()
        {
            bool bRet = true;
            try
            {
                for (int i = 0; i < lst.Count; i++ )
                {
                    CActivityLine line = (CActivityLine)lst[i];
                    line.DBInterface = _DBInterface;
                    line.iItemId = this.iItemId;
                    line.iAddsLineId = this.iAddsLineId;
                    line.iIndex = (i == 0 ? Convert.ToInt16(-1) : Convert.ToInt16(i));
                    // This list's own iAddsLineId goes in as the adds line to ignore. A result of
                    // 0 covers both a failed vacancy check and a database result of 0.
                    if (line.InsUpdActivity(iAddsLineId) == 0)
                    {
                        bRet = false;
                    }
                }
            }
            catch
            {
                return false;
            }
            return bRet;
        }

        /// <summary>
        /// Replaces the list with the returned rows in their order and loads each line by a second
        /// query keyed on its iIndex. iExtraId is overwritten on every row, so it ends with the
        /// last row's value. With no rows it keeps its old value. An exception returns false and
        /// leaves the lines read so far in the list.
        /// </summary>
        public override bool LoadFromDB(short a_iItemId, int a_iAddsLineId)
        {
            try
            {
                iItemId = a_iItemId;
                iAddsLineId = a_iAddsLineId;
                lst.Clear();
                CActivityLine line;
                DataSet ds = _DBInterface.dsActivities_ByAddsLine(iItemId, iAddsLineId);
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    line = new CActivityLine(_DBInterface);
                    Int16 iIndex = Convert.ToInt16(ds.Tables[0].Rows[i]["iIndex"]);
                    iExtraId = Convert.ToInt16(ds.Tables[0].Rows[i]["iExtraId"]);
                    line.LoadFromDB(_DBInterface, iItemId, iAddsLineId, iIndex);
                    line.iIndex = iIndex;
                    lst.Add(line);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The lines are merged first and each merged block is checked in turn. The loop stops at
        /// the first block without room and leaves that block's engine code in iResult. With no
        /// valid lines the result is true and iResult stays 3. The grouping call sits outside the
        /// try, so its exceptions reach the caller.
        /// </summary>
        public override bool bVacancy(out int iResult)
        {
            iResult = 3;
            bool bVacancy = true;
            ClstActivities lstActvGroup = CActivitiesMgr.GetLstActivities_GroupBy(_DBInterface, this);
            try
            {
                for (int i = 0; bVacancy && i < lstActvGroup.lst.Count; i++)
                {
                    CActivityLine line = (CActivityLine)lstActvGroup.lst[i];
                    line.iItemId = this.iItemId;
                    line.iAddsLineId = this.iAddsLineId;
                    bVacancy = line.bVacancy(out iResult, this.iAddsLineId);
                }
            }
            catch 
            {
                return false;
            }
            return bVacancy;
        }

        public override string ToString()
        {
            string s = iItemId.ToString() + "%" +
                    iAddsLineId.ToString() + "%" +
                    iExtraId.ToString() + "%";
            for (int i = 0; lst != null && i < lst.Count; i++)
            {
                CActivityLine line = (CActivityLine)lst[i];
                if (i > 0)
                {
                    s += "^";
                }
                s += line.ToString();
            }
            return s;
        }

        /// <summary>
        /// Reverses ToString. Fewer than four '%' fields or a non-numeric id returns false, and any
        /// ids parsed before that stay set. An empty fourth field yields an empty list. Each '^'
        /// piece becomes a new CActivityLine whatever its FromString returns.
        /// </summary>
        public override bool FromString(string sLstActivities)
        {
            try
            {
                string[] _LineParams = sLstActivities.Split(Convert.ToChar("%"));
                iItemId = Convert.ToInt16(_LineParams[0]);
                iAddsLineId = Convert.ToInt32(_LineParams[1]);
                iExtraId = Convert.ToInt16(_LineParams[2]);

                string s = _LineParams[3];
                if (lst == null)
                {
                    lst = new List<BCActivityLine>();
                }
                else
                {
                    lst.Clear();
                }
                if (s.Length > 0)
                {
                    _LineParams = s.Split(Convert.ToChar("^"));
                    for (int k = 0; k < _LineParams.Length; k++)
                    {
                        CActivityLine line = new CActivityLine(_DBInterface);
                        line.FromString(_LineParams[k]);
                        lst.Add(line);
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
    }

    public class CActivityLine : BCActivityLine
    {
        public CActivityLine(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// The three overloads pass their arguments on to CActivitiesMgr. The shorter ones let it
        /// fill in 0 for the adds line and -1 for the index.
        /// </summary>
        public override bool bVacancy(out int iResult)
        {
            return CActivitiesMgr.bVacancy(_DBInterface, iItemId, this, out iResult);
        }
        public override bool bVacancy(out int iResult, int iIgnore_AddsLineId)
        {
            return CActivitiesMgr.bVacancy(_DBInterface, iItemId, this, out iResult, iIgnore_AddsLineId);
        }
        public override bool bVacancy(out int iResult, int iIgnore_AddsLineId, Int16 iIgnore_Index)
        {
            return CActivitiesMgr.bVacancy(_DBInterface, iItemId, this, out iResult, iIgnore_AddsLineId, iIgnore_Index);
        }

        public override int InsUpdActivity()        //Not forcing if no space
        {
            int iIgnore_AddsLineId = 0;
            return InsUpdActivity(iIgnore_AddsLineId);
        }

        public override int InsUpdActivity(int iIgnore_AddsLineId)   //Not forcing if no space
        {
            Int16 iIgnore_Index = -1;
            return InsUpdActivity(iIgnore_AddsLineId, iIgnore_Index);
        }

        /// <summary>
        /// The write happens only when the vacancy check passes. Otherwise the method returns 0
        /// without touching the database and drops the engine code held in RetVal.
        /// </summary>
        public override int InsUpdActivity(int iIgnore_AddsLineId, Int16 iIgnore_Index)   //Not forcing if no space
        {
            int iRetVal = 0;
            int RetVal;
            if (bVacancy(out RetVal, iIgnore_AddsLineId, iIgnore_Index))
            {
                iRetVal = _DBInterface.InsUpdActivity(iItemId, iAddsLineId, iIndex, 
                                                            iActivityItemId, iActivityId, 
                                                            dtStart, dtEnd, 
                                                            iQty, iTreatId,
                                                            iWorkerId, sRemark, 
                                                            sGuestName, iGender);
            }
            return iRetVal;
        }
        public override bool UpdActivity_RoomStatus()
        {
            return _DBInterface.UpdActivity_RoomStatus(iItemId, iAddsLineId, iIndex, iRoomStatus);
        }

        /// <summary>
        /// Returns false with no field changed when the query finds no row. Optional columns fall
        /// back when they are missing or can't be converted: 0 for ids and room status, empty text,
        /// and 1 for iQty. iActivityItemId, iActivityId, dtStart and dtEnd have no fallback, so a
        /// bad value in one of them returns false after the earlier fields have already been set.
        /// </summary>
        public override bool LoadFromDB(Int16 a_iItemId, int a_iAddsLineId, Int16 a_iIndex)
        {
            bool RetVal = false;
            try
            {
                DataSet ds = _DBInterface.dsActivities_ByAddsLine(a_iItemId, a_iAddsLineId, a_iIndex);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataRow dr = ds.Tables[0].Rows[0];
                    iItemId = a_iItemId;
                    iAddsLineId = a_iAddsLineId;
                    iActivityItemId = Convert.ToInt16(dr["iActivityItemId"]);
                    iActivityId = Convert.ToInt16(dr["iActivityId"]);
                    try { iTreatId = Convert.ToInt64(dr["iTreatId"]); }
                    catch { iTreatId = 0; }
                    try { iWorkerId = Convert.ToInt16(dr["iWorkerId"]); }
                    catch { iWorkerId = 0; }
                    try { sRemark = dr["sRemark"].ToString(); }
                    catch { sRemark = ""; }
                    try { sGuestName = dr["sGuestName"].ToString();}
                    catch { sGuestName = ""; }
                    iIndex = a_iIndex;
                    try { iQty = Convert.ToInt16(dr["iQty"]); }
                    catch { iQty = 1; }
                    dtStart = Convert.ToDateTime(dr["dtStart"]);
                    dtEnd = Convert.ToDateTime(dr["dtEnd"]);
                    try { iRoomStatus = Convert.ToInt16(dr["iRoomStatus"]); }
                    catch { iRoomStatus = 0; }
                    try { iReservationsLineId = Convert.ToInt32(dr["iReservationLineId"]); }
                    catch { iReservationsLineId = 0; }
                    RetVal = true;

                }
            }
            catch
            {
                RetVal = false;
            }
            return RetVal;
        }

        /// <summary>
        /// The new worker id stays on the object even when the save returns 0.
        /// </summary>
        public override int ChangeWorkerId(short iNewWorkerId)
        {
            iWorkerId = iNewWorkerId;
            return InsUpdActivity();
        }
    }



    public static class CActivitiesMgr
    {
        public static bool bVacancy(BCDBInterface _DBInterface, Int16 iItemId, CActivityLine Activity, out int iResult)
        {
            int iIgnore_AddsLineId = 0;    //No need to ignore
            return bVacancy(_DBInterface, iItemId, Activity, out iResult, iIgnore_AddsLineId);
        }
        public static bool bVacancy(BCDBInterface _DBInterface, Int16 iItemId, CActivityLine Activity, out int iResult, int iIgnore_AddsLineId)
        {
            Int16 iIgnore_Index = -1;        //No need to ignore
            return bVacancy(_DBInterface, iItemId, Activity, out iResult, iIgnore_AddsLineId, iIgnore_Index);
        }

        /// <summary>
        /// If the activity item, activity id or quantity is 0, the engine is skipped, the result is
        /// true and iResult is 9. Otherwise iResult takes the engine's code, and vacancy is true
        /// only when that code is 0.
        /// </summary>
        public static bool bVacancy(BCDBInterface _DBInterface, Int16 iItemId, CActivityLine Activity, out int iResult, int iIgnore_AddsLineId, Int16 iIgnore_Index)
        {
            iResult = 9;
            if (Activity.iActivityItemId != 0 && Activity.iActivityId != 0 && Activity.iQty != 0)
            {
                iResult = (int)EldeTro.eVacancyEngine_RetVal_t.OK;

                VacancyEngine.CActvVacancyEngine VacancyEngine = new VacancyEngine.CActvVacancyEngine(_DBInterface);
                EldeTro.eVacancyEngine_RetVal_t RetVal = VacancyEngine.CheckVacancy(Activity.iItemId, Activity, iIgnore_AddsLineId, iIgnore_Index);
                bool bVacancy = ((RetVal == 0) ? true : false);
                iResult = (int)RetVal;
                return bVacancy;
            }
            return true;
        }

        /// <summary>
        /// Reads the input and builds a new list of merged blocks that carry only the activity ids,
        /// quantity and times. A line is used only when its activity item id is positive, its
        /// activity id is positive or -1, its quantity is positive and its end is after its start.
        /// Used lines are bucketed by activity id and activity item id in first-seen order.
        /// </summary>
        public static ClstActivities GetLstActivities_GroupBy(BCDBInterface a_DBInterface, BClstActivities lstActivities)
        {
            ClstActivities lstActivitiesGrouped = new ClstActivities(a_DBInterface);
            CActv_dtLinkedList actvdtList = new CActv_dtLinkedList();
            System.Collections.ArrayList arrActvdtList = new System.Collections.ArrayList();
            CdtNode node;
            CActivityLine line;
            int iIndex;
            int iInterval = 60;
            CdtLinkedList cdtList;
            Int16 iQty;

            for(int i=0; i < lstActivities.lst.Count; i++)
            {
                line = (CActivityLine)lstActivities.lst[i];
                // This runs for every line, skipped ones included, so the merge below uses the
                // last input line's interval for all buckets. With an empty input it stays 60.
                iInterval = line.iActvInterval;
                if(line.iActivityItemId > 0)
                    if (line.iActivityId > 0 || line.iActivityId == -1)  //-1 = closing time blocked
                        if (line.iQty > 0 && line.dtEnd > line.dtStart)
                        {
                            iIndex = -1;
                            for (int l = 0; iIndex < 0 && l < arrActvdtList.Count; l++)
                            {
                                if (line.iActivityId == ((CActv_dtLinkedList)arrActvdtList[l]).iActivityId &&
                                    line.iActivityItemId == ((CActv_dtLinkedList)arrActvdtList[l]).iActivityItemId)
                                {
                                    iIndex = l;
                                }
                            }
                            if (iIndex < 0)
                            {
                                actvdtList = new CActv_dtLinkedList();
                                actvdtList.iActivityId = line.iActivityId;
                                actvdtList.iActivityItemId = line.iActivityItemId;
                                actvdtList.lstLinkedDates = new CdtLinkedList();
                                arrActvdtList.Add(actvdtList);
                                iIndex = arrActvdtList.Count - 1;
                            }
                            // Adds one node per slot start, and the loop ends only when the
                            // interval is positive. At 60 minutes, 10:00–12:00 gives slots 10:00
                            // and 11:00. A second line of the same activity covering 11:00–13:00
                            // adds 11:00 and 12:00, and Push sums the two 11:00 quantities.
                            for (DateTime dt = line.dtStart; dt < line.dtEnd; dt = dt.AddMinutes(line.iActvInterval))
                            {
                                actvdtList = (CActv_dtLinkedList)arrActvdtList[iIndex];
                                node = new CdtNode();
                                node.dt = dt;
                                node.iQty = line.iQty;
                                actvdtList.lstLinkedDates.Push(node);
                            }
                        }
            }

            // Slots come out in ascending time. A block grows while the next slot starts no later
            // than the block's end and has the same quantity. A gap or a quantity change closes
            // the block and opens a new one. Continuing the example, 10:00 q1, 11:00 q2 and 12:00
            // q1 give three one-hour blocks at quantities 1, 2 and 1.
            for (int i = 0; i < arrActvdtList.Count; i++)
            {
                iQty = 0;
                CActivityLine actvWrk = null;
                cdtList = ((CActv_dtLinkedList)arrActvdtList[i]).lstLinkedDates;
                node = cdtList.Pop();
                while (node != null)
                {
                    if(actvWrk == null)
                    {
                        iQty = node.iQty;
                        actvWrk = new CActivityLine(a_DBInterface);
                        actvWrk.iActivityId = actvWrk.iActivityId = ((CActv_dtLinkedList)arrActvdtList[i]).iActivityId;
                        actvWrk.iActivityItemId = actvWrk.iActivityItemId = ((CActv_dtLinkedList)arrActvdtList[i]).iActivityItemId;
                        actvWrk.iQty = iQty;
                        actvWrk.dtStart = node.dt;
                        actvWrk.dtEnd = actvWrk.dtStart.AddMinutes(iInterval);
                    }
                    else if (actvWrk != null && node != null && (actvWrk.dtEnd < node.dt || iQty != node.iQty))
                    {
                        lstActivitiesGrouped.lst.Add(actvWrk);
                        actvWrk = null;
                        iQty = node.iQty;
                        actvWrk = new CActivityLine(a_DBInterface);
                        actvWrk.iActivityId = actvWrk.iActivityId = ((CActv_dtLinkedList)arrActvdtList[i]).iActivityId;
                        actvWrk.iActivityItemId = actvWrk.iActivityItemId = ((CActv_dtLinkedList)arrActvdtList[i]).iActivityItemId;
                        actvWrk.iQty = iQty;
                        actvWrk.dtStart = node.dt;
                        actvWrk.dtEnd = actvWrk.dtStart.AddMinutes(iInterval);
                    }
                    else
                    {
                        actvWrk.dtEnd = node.dt.AddMinutes(iInterval);
                    }
                    node = cdtList.Pop();
                }
                if (actvWrk != null)
                {
                    lstActivitiesGrouped.lst.Add(actvWrk);
                    actvWrk = null;
                }
            }
            return lstActivitiesGrouped;
        }

    }

    public class CdtNode
    {
        public DateTime dt;
        public Int16 iQty;
        public CdtNode Next;
    }
    /// <summary>
    /// Keeps its nodes in ascending dt with at most one node per time, so Pop returns the earliest
    /// slot first.
    /// </summary>
    public class CdtLinkedList
    {
        private CdtNode _StartNode;

        public void Clear()
        {
            this._StartNode = null;
        }

        /// <summary>
        /// Walks past the nodes earlier than the new one. It then appends the node at the end,
        /// links it in before the first later node, or, when a node has the same time, adds the new
        /// quantity to that node and drops the new one. An appended node keeps its own Next, so it
        /// should arrive with Next null.
        /// </summary>
        public void Push(CdtNode Node)
        {
            if (this._StartNode == null)
            {
                this._StartNode = Node;
            }
            else
            {
                CdtNode nOld = null;
                CdtNode nWrk = this._StartNode;
                while (nWrk != null && Node.dt > nWrk.dt)
                {
                    nOld = nWrk;
                    nWrk = nWrk.Next;
                }
                if (nWrk == null)
                { //end of list
                    nOld.Next = Node;
                }
                else if (nOld == null && Node.dt < nWrk.dt)
                { //Start of table
                    Node.Next = nWrk;
                    this._StartNode = Node;
                }
                else if (Node.dt == nWrk.dt)
                { //add Qty
                    nWrk.iQty += Node.iQty;
                    Node = null;
                }
                else if (nOld == null)
                { 
                    Node.Next = this._StartNode;
                    this._StartNode = Node;
                }
                else
                { //New date between two dates at the middle of the table
                    nOld.Next = Node;
                    Node.Next = nWrk;
                }
            }
        }
        /// <summary>
        /// Returns null when the list is empty. A removed node still links to the rest of the list.
        /// </summary>
        public CdtNode Pop()
        {
            CdtNode node = this._StartNode;
            if (this._StartNode != null)
            {
                this._StartNode = this._StartNode.Next;
            }
            return node;
        }
    }

    /// <summary>
    /// One bucket per pair of activity id and activity item id, holding the summed slots of all its
    /// lines.
    /// </summary>
    public class CActv_dtLinkedList
    {
        public Int16 iActivityItemId;
        public Int16 iActivityId;
        public CdtLinkedList lstLinkedDates;
    }
}
