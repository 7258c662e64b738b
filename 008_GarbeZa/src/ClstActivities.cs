/*
 * Holds the activity lines of one item and addition line (iItemId, iAddsLineId) and saves, loads,
 * checks and serializes them. Before a line is saved or checked, the list copies its database
 * handle, token, service and keys onto it, because CActivityLine reads those fields itself. On the
 * local path, saving the first line first deactivates every existing activity of that addition;
 * each line is then updated or inserted by its position. With a service, each line is sent to the
 * service instead. Loading reads only active rows and renumbers them 0 to n-1.
 */
using System;
using System.Collections;
using EZdb;
using EZMisc;

namespace GarbeZa
{
    //Esta clase almacena la lista de actividades de una reservación/adición
    public class ClstActivities
    {
        public ClstActivities()
        {
            lst = new ArrayList();
        }

        public CMdb _mdb;

        public CMdb mdb 
        {
            get { return _mdb; }
            set { _mdb = value; }
        }

        public CInfoToken _Token;

        public CInfoToken Token
        {
            get { return _Token; }
            set {_Token = value;}
        }

        public CWebService _Service;

        public CWebService Service
        {
            get { return _Service; }
            set { _Service = value; }
        }

        public short iItemId;
        public int iAddsLineId;

        public ArrayList lst;

        /// <summary>
        /// Returns true when no exception escapes; the per-line results of InsUpdActivity are not
        /// checked. An empty list returns true and writes nothing.
        /// </summary>
        public bool InsUpd()
        {
            bool bRes = false;
            
            try
            {
                CActivityLine Node;
            
                for (int i = 0; i < lst.Count; i++)
                {
                    Node = (CActivityLine)lst[i];

                    Node._mdb                = _mdb;
                    Node._Service = _Service;
                    Node._Token               = _Token;
                    Node.iItemId = iItemId;
                    Node.iAddsLineId = iAddsLineId;                    
                    // Index -1 on the first line tells InsUpdActivity to deactivate the addition's
                    // existing activities before saving. That line is then stored as index 0, and
                    // the others keep positions 1, 2 and so on.
                    Node.iIndex = (i == 0 ? Convert.ToInt16(-1) : Convert.ToInt16(i));

                    Node.InsUpdActivity();
                }

                bRes = true;
            }
            catch
            {
    
            }

            return bRes;
        }

        public short iExtraId;

        public bool LoadFromDB(short a_iItemId, int a_iAddsLineId)
        {
            bool bRes = false;

            try
            {
                iItemId = a_iItemId;
                iAddsLineId = a_iAddsLineId;

                // The list is cleared before the query runs, so a failure returns false and leaves
                // the list empty.
                lst.Clear();
                                
                // iStatus > 0 skips lines that were saved as inactive.
                string sQ = "select iIndex from Activities where iStatus > 0 and iItemId = @iItemId and iAddsLineId = @iAddsLineId ORDER BY iIndex";
                sQ = sQ.Replace("@iItemId", a_iItemId.ToString());
                sQ = sQ.Replace("@iAddsLineId", a_iAddsLineId.ToString());

                System.Data.DataSet dsAct = _mdb.ds(sQ);

                CActivityLine Node;

                for (int i = 0; i < dsAct.Tables[0].Rows.Count; i++)
                {
                    Node = new CActivityLine();
                    // A line whose own load fails is still added, with default field values.
                    Node.LoadFromDB(_mdb, iItemId, iAddsLineId, Convert.ToInt16(dsAct.Tables[0].Rows[i]["iIndex"]));
                    // Database indexes may have gaps, so positions are renumbered to match the
                    // indexes a later InsUpd writes.
                    Node.iIndex = Convert.ToInt16(i);

                    lst.Add(Node);
                }

                bRes = true;
            }
            catch
            {

            }

            return bRes;
        }

        public bool bVacancy(out int iResult)
        {
            // iResult starts at 3, which is what the caller gets if the grouped list is empty.
            iResult = 3;
            
            bool bRes = true;

            CActivityLine Node;

            // The check runs over the list returned by CActivitiesMgr.GetLstActivities_GroupBy,
            // not over lst itself.
            ClstActivities myLstActivities = CActivitiesMgr.GetLstActivities_GroupBy(this);

            try
            {                              
                for (int i = 0; bRes && i < myLstActivities.lst.Count; i++)
                {
                    Node = (CActivityLine)myLstActivities.lst[i];
                                        
                    Node._mdb = _mdb;
                    Node._Service = _Service;
                    Node._Token = _Token;
                    Node.iItemId = iItemId;
                    Node.iAddsLineId = iAddsLineId;
                    
                    // The loop stops at the first failing line, so iResult holds that line's
                    // result, or the last line's result when all pass. An exception returns false.
                    bRes = Node.bVacancy(out iResult);
                }
            }
            catch
            {
                return false;
            }

            return bRes;
        }

        public override string ToString()
        {
            string s = "";

            // Format: item%adds%extra% followed by the lines joined with '^', each line in
            // CActivityLine's '~' form.
            s += iItemId.ToString() + "%";
            s += iAddsLineId.ToString() + "%";
            s += iExtraId.ToString() + "%";

            for (int i = 0; lst != null && i < lst.Count; i++)
            {
                CActivityLine Node = (CActivityLine)lst[i];

                if (i > 0) { s += "^"; }

                s += Node.ToString();
            }

            return s;
        }

        public bool FromString(string sLstActivities)
        {
            bool bRes = false;

            try
            {
                // Fewer than four '%' parts throw on indexing, and the method returns false.
                string[] ln = sLstActivities.Split(Convert.ToChar("%"));

                iItemId = Convert.ToInt16(ln[0]);
                iAddsLineId = Convert.ToInt32(ln[1]);
                iExtraId = Convert.ToInt16(ln[2]);

                string sActivities = ln[3];

                if (lst == null)
                {
                    lst = new ArrayList();
                }
                else
                {
                    lst.Clear();
                }

                // An empty activity part leaves the list empty rather than adding a blank line.
                if (sActivities.Length > 0)
                {
                    string[] arActivities = sActivities.Split(Convert.ToChar("^"));

                    for (int i = 0; i < arActivities.Length; i++)
                    {
                        CActivityLine Node = new CActivityLine();

                        // Lines that fail to parse are still added, because
                        // CActivityLine.FromString catches its own errors.
                        Node.FromString(arActivities[i]);

                        lst.Add(Node);
                    }
                }

                bRes = true;
            }
            catch
            {

            }

            return bRes;
        }
    }

    //Esta clase almacena una línea de habitación/día/persona
    public class CActivityLine
    {
        public short iItemId;
        public int iAddsLineId;
        public int iReservationsLineId;
        public short iIndex;
        
        public short iActivityItemId;
        public short iActivityId;
        public short iExtraId;
        public int iTreatId = 0;
        public short iWorkerId = 0;
        
        public short iChangeLevel = 0;
        public short iQty = 1;
                        
        public DateTime dtStart;
        public DateTime dtEnd;
        public short iRoomStatus = 0;
        public string sRemark = "";

        /// <summary>
        /// When null, saving and room status updates go straight to _mdb; otherwise they go through
        /// the service.
        /// </summary>
        public CWebService _Service = null;

        public CMdb _mdb;
        public CInfoToken _Token;

        public int iActvInterval = 15; // 15 minutes intervals by default

        /// <summary>
        /// Both overloads pass this line together with its _mdb and _Token to CActivitiesMgr, so
        /// those fields must be set first; the second overload also passes iIgnore_AddsLineId
        /// through.
        /// </summary>
        public bool bVacancy(out int iResult)
        {
            return CActivitiesMgr.bVacancy(_mdb, _Token, this, out iResult);
        }

        public bool bVacancy(out int iResult, int iIgnore_AddsLineId)
        {
            return CActivitiesMgr.bVacancy(_mdb, _Token, this, out iResult, iIgnore_AddsLineId);
        }

        //duración de la actividad en minutos
        public int iDuration
        {
            get
            {
                TimeSpan iDur = dtEnd - dtStart;
                // Only the Hours and Minutes parts of the span are used: 09:00 to 10:30 gives
                // 1*60+30 = 90.
                return (iDur.Hours * 60) + iDur.Minutes;
            }

            set
            {                
                // The end is computed from dtStart, so dtStart must be set before the duration.
                dtEnd = dtStart.AddMinutes(value);
            }
        }

        /// <summary>
        /// Returns 1 when both the activity row and its Adds date were written locally, or the
        /// service result otherwise. Returns 0 when the vacancy check or a write fails. Exceptions
        /// are logged and return the value reached so far.
        /// </summary>
        public int InsUpdActivity()
        {
            int iRes = 0;

            string sQ;

            string sQIns = "insert into Activities (iItemId, iAddsLineId, iIndex, iActivityItemId, iActivityId, iStatus, iQty, dtStart, dtEnd, dtRepl, iTreatId, iWorkerId, sRemark) Values(@iItemId, @iAddsLineId, @iIndex, @iActivityItemId, @iActivityId, @iStatus, @iQty, '@dtStart', '@dtEnd', '@dtRepl', @iTreatId, @iWorkerId, '@sRemark')";

            string sQUpd = "update Activities set iActivityItemId = @iActivityItemId, iActivityId = @iActivityId, iQty = @iQty, dtStart = '@dtStart', dtEnd = '@dtEnd', iStatus = @iStatus, dtRepl = '@dtRepl', iTreatId = @iTreatId, iWorkerId = @iWorkerId, sRemark = '@sRemark' WHERE iItemId = @iItemId and iAddsLineId = @iAddsLineId and iIndex = @iIndex";
            
            
            int iResult;
            
            short iStatus;
         

            try
            {
                if (_Service == null)
                {
                    // The local path writes nothing unless the vacancy check passes; the service
                    // path does no check here.
                    if (bVacancy(out iResult))
                    {
                        if (iIndex == -1)
                        {
                            // Deactivates all activities of the addition, so lines no longer in
                            // the list stay inactive; the current line is then saved at index 0.
                            sQ = "update Activities set iStatus = 0, dtRepl = '@dtRepl' WHERE iItemId = @iItemId and iAddsLineId = @iAddsLineId";
                            sQ = sQ.Replace("@iItemId", iItemId.ToString());
                            sQ = sQ.Replace("@iAddsLineId", iAddsLineId.ToString());

                            sQ = sQ.Replace("@dtRepl", dt.Now().ToString("yyyy-MM-dd HH:mm"));
                            _mdb.ExecuteSQL(sQ);

                            iIndex = 0;
                        }


                        sQ = "select count(iItemId) from Activities where iItemId = @iItemId and iAddsLineId = @iAddsLineId and iIndex = @iIndex";
                        sQ = sQ.Replace("@iItemId", iItemId.ToString());
                        sQ = sQ.Replace("@iAddsLineId", iAddsLineId.ToString());
                        sQ = sQ.Replace("@iIndex", iIndex.ToString());

                        // An existing row at this index is updated and otherwise a new one is
                        // inserted, so re-saving by position reuses rows.
                        if (_mdb.ExecuteIntScalar(sQ) > 0)
                        {
                            sQ = sQUpd;
                        }
                        else
                        {
                            sQ = sQIns;
                        }

                        sQ = sQ.Replace("@iItemId", iItemId.ToString());
                        sQ = sQ.Replace("@iAddsLineId", iAddsLineId.ToString());
                        sQ = sQ.Replace("@iActivityItemId", iActivityItemId.ToString());
                        sQ = sQ.Replace("@iActivityId", iActivityId.ToString());
                        sQ = sQ.Replace("@iIndex", iIndex.ToString());

                        // A zero-length span, a zero quantity or activity id 0 saves the row as
                        // inactive (status 0), which the loaders skip.
                        if (dtStart == dtEnd || iQty == 0 || iActivityId == 0)
                        {
                            sQ = sQ.Replace("@iStatus", "0");
                        }
                        else
                        {
                            sQ = sQ.Replace("@iStatus", "1");
                        }

                        // Times are written to the minute, so seconds are lost.
                        sQ = sQ.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd HH:mm"));
                        sQ = sQ.Replace("@dtEnd", dtEnd.ToString("yyyy-MM-dd HH:mm"));
                        sQ = sQ.Replace("@iQty", iQty.ToString());
                        
                        sQ = sQ.Replace("@dtRepl", dt.Now().ToString("yyyy-MM-dd HH:mm"));

                        sQ = sQ.Replace("@iTreatId", iTreatId.ToString());
                        sQ = sQ.Replace("@iWorkerId", iWorkerId.ToString());
                        // Quotes are doubled to keep the remark inside its SQL literal.
                        sQ = sQ.Replace("@sRemark", (sRemark ?? "").Replace("'", "''"));

                        iRes = _mdb.ExecuteSQL(sQ) ? 1 : 0;

                        if (iRes > 0)
                        {
                            // The addition's dtValue takes the date part of this line's start.
                            // When several lines are saved in a row, the last one saved sets it.
                            sQ = "update Adds set dtValue = '@dtStart', dtRepl = '@dtRepl' where iItemId = @iItemId and iLineId = @iAddsLineId";

                            sQ = sQ.Replace("@iItemId", iItemId.ToString());
                            sQ = sQ.Replace("@iAddsLineId", iAddsLineId.ToString());
                            sQ = sQ.Replace("@dtStart", dtStart.ToString("yyyy-MM-dd"));
                            sQ = sQ.Replace("@dtRepl", dt.Now().ToString("yyyy-MM-dd HH:mm"));

                            iRes = _mdb.ExecuteSQL(sQ) ? 1 : 0;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {                
                    if (dtStart == dtEnd || iQty == 0 || iActivityId == 0)
                    {
                        iStatus = 0;
                    }
                    else
                    {
                        iStatus = 1;
                    }


                    // An index of -1 is passed to the service unchanged.
                    iRes = _Service.InsUpdActivity(iItemId, iAddsLineId, iIndex, iActivityItemId, iActivityId, dtStart, dtEnd, iQty, iStatus, iTreatId, iWorkerId, sRemark);
                }
            }
            catch(Exception ex)
            {
                CLogger.LogErr("InsUpdActivity", ex);
            }

            return iRes;
        }	//		InsUpdActivity

        public bool UpdActivity_RoomStatus()
        {
            string sQ;

            bool bRes = true;
            
            try
            {
                if (_Service == null)
                {
                    sQ = "update Activities set iRoomStatus = @iRoomStatus, dtRepl = '@dtRepl' WHERE iItemId = @iItemId and iAddsLineId = @iAddsLineId and iIndex = @iIndex";
                    sQ = sQ.Replace("@iItemId", iItemId.ToString());
                    sQ = sQ.Replace("@iAddsLineId", iAddsLineId.ToString());
                    sQ = sQ.Replace("@iIndex", iIndex.ToString());
                    sQ = sQ.Replace("@iRoomStatus", iRoomStatus.ToString());
                    sQ = sQ.Replace("@dtRepl", dt.Now().ToString("yyyy-MM-dd HH:mm"));
                    
                    bRes = _mdb.ExecuteSQL(sQ);
                }
                else
                {
                    // With a service, the local row is changed only after the service call
                    // succeeds; any exception makes the method return false.
                    bRes = _Service.UpdActivity_RoomStatus(iItemId, iAddsLineId, iIndex, iRoomStatus);

                    if (bRes)
                    {
                        sQ = "update Activities set iRoomStatus = @iRoomStatus, dtRepl = '@dtRepl' WHERE iItemId = @iItemId and iAddsLineId = @iAddsLineId and iIndex = @iIndex";
                        sQ = sQ.Replace("@iItemId", iItemId.ToString());
                        sQ = sQ.Replace("@iAddsLineId", iAddsLineId.ToString());
                        sQ = sQ.Replace("@iIndex", iIndex.ToString());
                        sQ = sQ.Replace("@iRoomStatus", iRoomStatus.ToString());
                        sQ = sQ.Replace("@dtRepl", dt.Now().ToString("yyyy-MM-dd HH:mm"));
                        
                        bRes = _mdb.ExecuteSQL(sQ);
                    }
                }
            }
            catch(Exception ex)
            {
                CLogger.LogErr("UpdActivity_RoomStatus", ex);
                bRes = false;
            }

            return bRes;
        }

        public override string ToString()
        {
            // Fourteen '~' fields in the order FromString reads them. Dates use the current
            // culture's short date and time formats, so the text must be parsed under the same
            // culture.
            return iItemId.ToString() + "~" + iAddsLineId.ToString() + "~" + iReservationsLineId.ToString() + "~" + iIndex.ToString() + "~" + iActivityItemId.ToString() + "~" + iActivityId.ToString() + "~" + iTreatId.ToString() + "~" + iWorkerId.ToString() + "~" + iExtraId.ToString() + "~" + dtStart.ToShortDateString() + " " + dtStart.ToShortTimeString() + "~" + dtEnd.ToShortDateString() + " " + dtEnd.ToShortTimeString() + "~" + iQty.ToString() + "~" + iRoomStatus.ToString() + "~" + sRemark;
        }

        public void FromString(string sValue)
        {
            // Split runs outside the try, so a null argument throws to the caller.
            string[] ln = sValue.Split(Convert.ToChar("~"));

            try
            {
                int iCounter = 0;
                iItemId = Convert.ToInt16(ln[iCounter++]);
                iAddsLineId = Convert.ToInt32(ln[iCounter++]);
                iReservationsLineId = Convert.ToInt32(ln[iCounter++]);
                iIndex = Convert.ToInt16(ln[iCounter++]);
                iActivityItemId = Convert.ToInt16(ln[iCounter++]);
                iActivityId = Convert.ToInt16(ln[iCounter++]);
                iTreatId = Convert.ToInt32(ln[iCounter++]);
                iWorkerId = Convert.ToInt16(ln[iCounter++]);
                iExtraId = Convert.ToInt16(ln[iCounter++]);
                dtStart = Convert.ToDateTime(ln[iCounter++]);
                dtEnd = Convert.ToDateTime(ln[iCounter++]);
                iQty = Convert.ToInt16(ln[iCounter++]);
                iRoomStatus = Convert.ToInt16(ln[iCounter++]);
                sRemark = ln[iCounter++];
            }
            catch
            {
                // On a parse failure, fields read before the failure keep their new values, later
                // ones keep their old values, and iQty is reset to 1.
                iQty = 1;                
            }
        }

        public bool LoadFromDB(CMdb a_mdb, short a_iItemId, int a_iAddsLineId, short a_iIndex)
        {
            bool bRes = false;

            // Joins Adds to pick up the reservation line id and reads only active rows; returns
            // false when no row matches.
            string sQ = "select ACT.*, A.iReservationLineId from Activities as ACT inner join Adds as A on ACT.iItemId = A.iItemId and ACT.iAddsLineId = A.iLineId where ACT.iStatus > 0 and ACT.iItemId = @iItemId and ACT.iAddsLineId = @iAddsLineId and ACT.iIndex = @iIndex";
            sQ = sQ.Replace("@iItemId", a_iItemId.ToString());
            sQ = sQ.Replace("@iAddsLineId", a_iAddsLineId.ToString());
            sQ = sQ.Replace("@iIndex", a_iIndex.ToString());

            try
            {
                // An _mdb that is already set takes precedence over the argument.
                if(_mdb == null)
                {
                    _mdb = a_mdb;
                }

                System.Data.DataSet dsAct = _mdb.ds(sQ);

                if (dsAct.Tables[0].Rows.Count > 0)
                {
                    System.Data.DataRow dr = dsAct.Tables[0].Rows[0];
                                        
                    iItemId                     = a_iItemId;
                    iAddsLineId                 = a_iAddsLineId;
                    iActivityItemId             = Convert.ToInt16(dr["iActivityItemId"]);
                    iActivityId                 = Convert.ToInt16(dr["iActivityId"]);

                    // Optional columns fall back to defaults when missing or null. dtStart and
                    // dtEnd have no fallback: if either fails, the whole load returns false with
                    // the earlier fields already set.
                    try
                    {
                        iTreatId                = Convert.ToInt32(dr["iTreatId"]);
                    }
                    catch
                    {
                        iTreatId                = 0;
                    }

                    try
                    {
                        iWorkerId               = Convert.ToInt16(dr["iWorkerId"]);
                    }
                    catch
                    {
                        iWorkerId               = 0;
                    }

                    try
                    {
                        sRemark                 = dr["sRemark"].ToString();
                    }
                    catch
                    {
                        sRemark                 = "";
                    }
                                        
                    iIndex                      = a_iIndex;
                    try
                    {
                        iQty                    = Convert.ToInt16(dr["iQty"]);
                    }
                    catch
                    {
                        iQty                    = 1;
                    }

                    dtStart                     = Convert.ToDateTime(dr["dtStart"]);
                    dtEnd                       = Convert.ToDateTime(dr["dtEnd"]);

                    try
                    {
                        iRoomStatus             = Convert.ToInt16(dr["iRoomStatus"]);
                    }
                    catch
                    {
                        iRoomStatus             = 0;
                    }
                    
                    try
                    {
                        iReservationsLineId     = Convert.ToInt32(dr["iReservationLineId"]);
                    }
                    catch
                    {
                        iReservationsLineId     = 0;
                    }

                    bRes = true;
                }
            }
            catch
            {
                bRes = false;
            }

            return bRes;
        }
        
        
        //Actualiza la tabla de actividades con una nueva persona.
        public int ChangeWorkerId(short iNewWorkerId)
        {
            // Saves through InsUpdActivity, so the whole row is rewritten and the local vacancy
            // check runs again; returns that method's result.
            this.iWorkerId = iNewWorkerId;

            return this.InsUpdActivity();
        }
    }
}
