/*
 * Carries out a drag-and-drop on the activities board. The dropped cell either moves one activity
 * to a new slot or swaps two activities. Dragger is the board, giving cell values, positions,
 * dialogs and refresh; Data is the database access; SourceId and TargetId name the cells. All four
 * must be set before Drop is called. A drop back onto its own cell is first turned into a move
 * across time slots by measuring how far it travelled. The room view then checks activity items
 * and allowed extras, while the worker view trades workers. Every write goes through
 * CActivityLine: load, change start, activity or worker, check bVacancy, ask the user, then
 * InsUpdActivity, followed by a replicate and a redraw.
 */
using EldeTro;
using EldeTro.Cache;
using RalteRia.Data.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using eUserPermission_t = EldeTro.eUserPermission_t;

namespace GalvaRix.ActivitiesBoard
{
    public class DragActivityCell
    {
        /// <summary>
        /// Board-side counterpart supplying permission, cell values, drop geometry, working hours,
        /// dialogs and redraw calls used by Drop.
        /// </summary>
        public IDragActivityCell Dragger { get; set; }
        public string SourceId { get; set; }
        /// <summary>
        /// Drop can overwrite TargetId when a drag inside one cell is turned into a move to a later
        /// or earlier slot.
        /// </summary>
        public string TargetId { get; set; }

        public BCDBInterface Data { get; set; }

        /// <summary>
        /// Nothing is written unless a vacancy check passes, the activity stays before the end of
        /// the day, and the user confirms. Every failed check either returns silently or shows a
        /// message.
        /// </summary>
        public void Drop()
        {
            // Read-only users are stopped before any cell or database value is read.
            if (Dragger.Permission == eUserPermission_t.ReadOnly)
            {
                Dragger.showInfo(Dragger.Translate("Access denied"));
                return;
            }
            Int16 iActivityId1 = 0;
            Int16 iActivityId2 = 0;
            Int16 iActivityItemId1 = 0;
            Int16 iActivityItemId2 = 0;

            Int16 iItemId1, iItemId2;
            int iLineId1, iLineId2;
            Int16 iIndex1, iIndex2;

            Int16 iWorkerId1 = 0;
            Int16 iWorkerId2 = 0;

            DateTime dDateTimeNow = dt.Now();
            // Set when a drop on its own cell travelled far enough to count as a move across
            // slots. It later makes both sides take the source cell's values and sends the flow
            // into the move branch.
            bool bDidWeMoveMultipleCells = false;

            // A drop on the cell it started from is measured in pixels to see whether the activity
            // was pulled along the time axis.
            if (TargetId != null && TargetId == SourceId)
            {
                int iT1 = 0;
                int iT2 = 0;

                // If anything in this block throws (including a zero ActvIntervalMin in the
                // division), TargetId stays equal to SourceId and the check further down skips the
                // whole drop.
                try
                {
                    var tuple = Dragger.DropPosition;
                    iT1 = tuple.Item1;
                    iT2 = tuple.Item2;
                    var iDragSourceCellWidth = tuple.Item3;

                    // Number of interval-long slots across the working day, in integer arithmetic.
                    // Example: hours 8 to 20 with a 15-minute interval give 12*60/15 = 48.
                    var iCellsInAnHour = (Dragger.DayWorkingEndHour - Dragger.DayWorkingStartHour) * 60 / (Dragger.ActvIntervalMin);
                    // Pixel width of one slot, found by splitting the dragged cell's width across
                    // the slots. Example: 960 / 48 = 20.
                    var iCellWidth = iDragSourceCellWidth / iCellsInAnHour;
                    var iPositionDifference = Math.Abs(iT2 - iT1);
                    var iTriggerToChangeClickedCell = 0.8;

                    // The drag counts as a move once it covers 80% of a slot. Example: with a
                    // 20-pixel slot, that is 16 pixels or more.
                    if (iPositionDifference >= iCellWidth * iTriggerToChangeClickedCell)
                    {
                        bDidWeMoveMultipleCells = true;
                        // Slots moved is 1 plus each further whole slot past the threshold.
                        // Example: distance 50 and width 20 give 1 + (50 - 16) / 20 = 2.
                        int iNumOfMultipleCellsWeMoved = 1 + (iPositionDifference - Convert.ToInt32(iTriggerToChangeClickedCell * Convert.ToDouble(iCellWidth))) / iCellWidth;

                        int iDaysShift;
                        // A leftward drag means -1 in left-to-right layout and +1 in right-to-left
                        // layout; a rightward drag means the opposite.
                        iDaysShift = (iT2 < iT1) ? (Dragger.Rtl ? 1 : -1) : (Dragger.Rtl ? -1 : 1);

                        // The board resolves the direction and slot count into the cell id the
                        // activity lands in.
                        var roomInfo = Dragger.Date(TargetId, iDaysShift, iNumOfMultipleCellsWeMoved);
                        TargetId = roomInfo.Item1;
                        DateTime dTargetDateTime = roomInfo.Item2;
                    } //if
                }
                catch
                {
                    // pass
                } //catch
            } //if

            // Work continues only when there is a target distinct from the source.
            if (TargetId != null && SourceId != null && SourceId != TargetId)
            {
                if (!bDidWeMoveMultipleCells)
                {
                    iItemId1 = Int16.Parse(Dragger.CellValue(SourceId, "iItemId"));
                    iItemId2 = Int16.Parse(Dragger.CellValue(TargetId, "iItemId"));
                    iLineId1 = Int32.Parse(Dragger.CellValue(SourceId, "iAddsLineId"));
                    // An empty target cell has no add line, so iLineId2 becomes 0. That choice
                    // later selects the move branch instead of the swap branch.
                    try
                    {
                        iLineId2 = Int32.Parse(Dragger.CellValue(TargetId, "iAddsLineId"));
                    }
                    catch { iLineId2 = 0; }
                    iIndex1 = Int16.Parse(Dragger.CellValue(SourceId, "iIndex"));
                    try
                    {
                        // An empty target cell gives index -1.
                        iIndex2 = Int16.Parse(Dragger.CellValue(TargetId, "iIndex"));
                    }
                    catch { iIndex2 = -1; }
                    // The room view identifies rows by activity and activity item; the worker view
                    // identifies them by worker.
                    if (Dragger.ViewByRoom == true)
                    {
                        iActivityId1 = Int16.Parse(Dragger.CellValue(SourceId, "iActivityId"));
                        iActivityId2 = Int16.Parse(Dragger.CellValue(TargetId, "iActivityId"));
                        iActivityItemId1 = Int16.Parse(Dragger.CellValue(SourceId, "iActivityItemId"));
                        iActivityItemId2 = Int16.Parse(Dragger.CellValue(TargetId, "iActivityItemId"));
                    }
                    else
                    {
                        iWorkerId1 = Int16.Parse(Dragger.CellValue(SourceId, "iWorkerId"));
                        iWorkerId2 = Int16.Parse(Dragger.CellValue(TargetId, "iWorkerId"));
                    }
                } //if
                else
                {
                    // For a slot move, both sides are the same activity, so every id is copied
                    // from the source cell.
                    iItemId2 = iItemId1 = System.Convert.ToInt16(Dragger.CellValue(SourceId, "iItemId"));
                    iLineId2 = iLineId1 = System.Convert.ToInt32(Dragger.CellValue(SourceId, "iAddsLineId"));
                    iIndex2 = iIndex1 = System.Convert.ToInt16(Dragger.CellValue(SourceId, "iIndex"));
                    if (Dragger.ViewByRoom == true)
                    {
                        iActivityId2 = iActivityId1 = System.Convert.ToInt16(Dragger.CellValue(SourceId, "iActivityId"));
                        iActivityItemId2 = iActivityItemId1 = System.Convert.ToInt16(Dragger.CellValue(SourceId, "iActivityItemId"));
                    }
                    else
                    {
                        iWorkerId2 = iWorkerId1 = System.Convert.ToInt16(Dragger.CellValue(SourceId, "iWorkerId"));
                    }

                    try
                    {
                        // make sure that when we are pulling the content over, we do not move it to between one day and another
                        bxActivities tmpActivity = Data.Activities(iItemId1, iLineId1, iIndex1);
                        // An activity whose start and end fall on different dates is not moved
                        // along the time axis. If loading it throws, the check is skipped.
                        if (tmpActivity.dtStart.Date != tmpActivity.dtEnd.Date) return;
                    }
                    catch
                    {
                        // pass
                    }
                } //else

                if (Dragger.ViewByRoom == true)
                {
                    // In the room view, a drop is considered only between cells of the same
                    // activity item; otherwise nothing happens.
                    if (iActivityItemId1 == iActivityItemId2)
                    {
                        bool activityExcClientDemands = false;
                        // prevent dragging between different activities
                        activityExcClientDemands = (iActivityId1 == iActivityId2);
                        // Move branch: the target slot is empty, or this is a slot move within the
                        // same row.
                        if (iLineId2 == 0 || bDidWeMoveMultipleCells)
                        {
                            if (!activityExcClientDemands)
                            {
                                // The add line's extra id (0 when there is no add line) selects
                                // the join-extras rows for the source activity item. The move is
                                // allowed when any active row names the target activity item and
                                // activity.
                                int iExtraId = Data.Adds(iItemId1, iLineId1) == null ? 0 : Data.Adds(iItemId1, iLineId1).iExtraId;
                                List<bxActivitiesJoinExtras> oRes4 = Data.ActivitiesJoinExtras(iActivityItemId1, (Int16)iExtraId).Where(J => J.bStatus && J.iActivityItemId == iActivityItemId2 && J.iActivityId == iActivityId2).ToList();
                                activityExcClientDemands = oRes4.Count > 0;
                            } //if
                            if (activityExcClientDemands)
                            {
                                DateTime dStart1 = Dragger.ActivityStart(SourceId), dStart2 = Dragger.ActivityStart(TargetId);
                                if (iActivityItemId1 == iActivityItemId2)
                                {
                                    // The same activity at the same start time means the drop
                                    // changes nothing.
                                    if (iActivityId1 == iActivityId2 && dStart1 == dStart2)
                                    {
                                        return;
                                    }
                                    // For activity id -1 on both sides, the board must approve the
                                    // room index pairing.
                                    if (iActivityId1 == -1 && iActivityId2 == -1)
                                    {
                                        if (!Dragger.CheckRoomIndex(SourceId, TargetId)) return;
                                    }
                                    CActivityLine clActivityLine = new CActivityLine(Data);
                                    // An interval of 0 defaults to 15 minutes for the vacancy
                                    // check.
                                    clActivityLine.iActvInterval = Dragger.ActvIntervalMin == 0 ? 15 : Dragger.ActvIntervalMin;
                                    clActivityLine.LoadFromDB(iItemId1, iLineId1, iIndex1);
                                    // Duration is read before dtStart is set and written back
                                    // after it, so the moved activity keeps the length loaded from
                                    // the database.
                                    int iDuration = clActivityLine.iDuration;
                                    clActivityLine.dtStart = dStart2;
                                    clActivityLine.iDuration = iDuration;
                                    clActivityLine.iActivityId = iActivityId2;
                                    int iRetCode;
                                    if (clActivityLine.bVacancy(out iRetCode, iLineId1, iIndex1))
                                    {
                                        // A slot that would end after the board's end of day is
                                        // dropped without a message.
                                        if (clActivityLine.dtEnd <= Dragger.EndOfDay)
                                        {
                                            // On confirmation, the source line and index are
                                            // rewritten in place. The board then replicates and
                                            // refreshes.
                                            if (Dragger.ShowYesNo(129))
                                            {
                                                clActivityLine.InsUpdActivity(iLineId1, iIndex1);
                                                Dragger.ReplicateByLast();
                                                Dragger.RefreshTheDisplay();
                                                return;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A failed vacancy check maps its code to a localized
                                        // message; codes without their own message show the enum
                                        // name.
                                        eVacancyEngine_RetVal_t eRetCode = (eVacancyEngine_RetVal_t)iRetCode;
                                        string sMsg = "";
                                        switch (eRetCode)
                                        {
                                            case eVacancyEngine_RetVal_t.OverrideByBlackRoom:
                                                sMsg = Data.Msg(276, Dragger.Lang);
                                                break;
                                            case eVacancyEngine_RetVal_t.MaximumQuantity:
                                                sMsg = Data.Msg(200, Dragger.Lang);
                                                break;
                                            case eVacancyEngine_RetVal_t.CannotGoBackBefore:
                                                sMsg = eRetCode.ToString();
                                                break;
                                            case eVacancyEngine_RetVal_t.NotOverlapByItem:
                                                sMsg = Data.Msg(201, Dragger.Lang);
                                                break;
                                            default:
                                                sMsg = eRetCode.ToString();
                                                break;
                                        } //switch
                                        Dragger.showInfo(sMsg);
                                        return;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Swap branch: the target cell holds another activity, so both must
                            // fit into each other's slot.
                            CActivityLine activityLine1 = null, activityLine2 = null;
                            bool bMakeSwitch = false;
                            if (!activityExcClientDemands)
                            {
                                Int16 iExtraId = Data.Adds(iItemId1, iLineId1) == null ? (Int16)0 : (Int16)Data.Adds(iItemId1, iLineId1).iExtraId;
                                List<bxActivitiesJoinExtras> oRes4 = Data.ActivitiesJoinExtras(iActivityItemId1, iExtraId).Where(J => J.bStatus && J.iActivityItemId == iActivityItemId2 && J.iActivityId == iActivityId2).ToList();
                                activityExcClientDemands = oRes4.Count > 0;
                            } //if
                            if (activityExcClientDemands)
                            {
                                DateTime dStart1 = Dragger.ActivityStart(SourceId), dStart2 = Dragger.ActivityStart(TargetId);
                                if (iActivityItemId1 == iActivityItemId2)
                                {
                                    if (iActivityId1 == iActivityId2 && dStart1 == dStart2)
                                    {
                                        return;
                                    }
                                    if (iActivityId1 == -1 && iActivityId2 == -1)
                                    {
                                        if (!Dragger.CheckRoomIndex(SourceId, TargetId)) return;
                                    }
                                    activityLine1 = new CActivityLine(Data);
                                    activityLine1.iActvInterval = Dragger.ActvIntervalMin;
                                    activityLine1.LoadFromDB(iItemId1, iLineId1, iIndex1);
                                    int iDuration = activityLine1.iDuration;
                                    activityLine1.dtStart = dStart2;
                                    activityLine1.iDuration = iDuration;
                                    activityLine1.iActivityId = iActivityId2;
                                    int iRetCode;
                                    // The source activity is checked at the target's start time
                                    // against the target's line and index.
                                    if (activityLine1.bVacancy(out iRetCode, iLineId2, iIndex2))
                                    {
                                        if (activityLine1.dtEnd <= Dragger.EndOfDay)
                                        {
                                            // This only records that the first half fits; the
                                            // reverse check below must pass before anything is
                                            // written.
                                            bMakeSwitch = true;
                                        }
                                    }
                                    else if (iRetCode == 4)
                                    {
                                        Dragger.showInfo(Data.Msg(201, Dragger.Lang));
                                    }
                                    else
                                    {
                                        Dragger.showInfo(Data.Msg(128, Dragger.Lang));
                                    }
                                }
                                if (bMakeSwitch)
                                {
                                    // The reverse permission uses the target's extra id and
                                    // activity item, and must list the source's activity item and
                                    // activity.
                                    Int16 iExtraId = Data.Adds(iItemId2, iLineId2) == null ? (Int16)0 : (Int16)Data.Adds(iItemId2, iLineId2).iExtraId;
                                    List<bxActivitiesJoinExtras> oRes4 = Data.ActivitiesJoinExtras(iActivityItemId2, iExtraId).Where(J => J.bStatus && J.iActivityItemId == iActivityItemId1 && J.iActivityId == iActivityId1).ToList();
                                    activityExcClientDemands = oRes4.Count > 0;
                                    if (activityExcClientDemands)
                                    {
                                        if (iActivityItemId1 == iActivityItemId2)
                                        {
                                            if (iActivityId1 == iActivityId2 && dStart1 == dStart2)
                                            {
                                                return;
                                            }
                                            if (iActivityId1 == -1 && iActivityId2 == -1)
                                            {
                                                if (!Dragger.CheckRoomIndex(SourceId, TargetId)) return;
                                            }
                                            activityLine2 = new CActivityLine(Data);
                                            activityLine2.iActvInterval = Dragger.ActvIntervalMin;
                                            // The target activity is loaded and moved to the
                                            // source's start time and activity id.
                                            activityLine2.LoadFromDB(iItemId2, iLineId2, iIndex2);
                                            int iDuration = activityLine2.iDuration;
                                            activityLine2.dtStart = dStart1;
                                            activityLine2.iDuration = iDuration;
                                            activityLine2.iActivityId = iActivityId1;
                                            int iRetCode;
                                            if (activityLine2.bVacancy(out iRetCode, iLineId1, iIndex1))
                                            {
                                                if (activityLine2.dtEnd <= Dragger.EndOfDay)
                                                {
                                                    if (Dragger.ShowYesNo(String.Format("{0} - {1}/{2}\n{3}", Data.Translate("swap", Dragger.Lang),
                                                                                                              Data.Translate("Activity", Dragger.Lang),
                                                                                                              Data.Translate("Room", Dragger.Lang),
                                                                                                              Data.Msg(129, Dragger.Lang))))
                                                    {
                                                        // switch activities between iLineId1 and iLineId2
                                                        Int16 iActivityQty = activityLine2.iQty;
                                                        activityLine2.iQty = 0;
                                                        int iResult = activityLine2.InsUpdActivity();
                                                        if (iResult > 0)
                                                        {
                                                            iResult = activityLine1.InsUpdActivity(activityLine2.iAddsLineId, activityLine2.iIndex);
                                                        }
                                                        if (iResult > 0)
                                                        {
                                                            activityLine2.iQty = iActivityQty;
                                                            iResult = activityLine2.InsUpdActivity(activityLine1.iAddsLineId, activityLine1.iIndex);
                                                        }
                                                        if (iResult == 0)
                                                        {
                                                            Dragger.ShowError(12);
                                                        }
                                                        Dragger.Replicate();
                                                        Dragger.RefreshTheDisplay();
                                                        return;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A failed reverse check shows one of two messages
                                                // by return code, and ends the drop.
                                                if (iRetCode == 4)
                                                {
                                                    Dragger.showInfo(Data.Msg(201, Dragger.Lang));
                                                }
                                                else
                                                {
                                                    Dragger.showInfo(Data.Msg(128, Dragger.Lang));
                                                }
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Worker view: start times come from the board cells, and rows are told apart
                    // by worker id.
                    DateTime dStart1 = Dragger.ActivityStart(SourceId), dStart2 = Dragger.ActivityStart(TargetId);
                    // Move branch: the activity takes the target row's worker and start time, and
                    // keeps its loaded duration.
                    if (iLineId2 == 0 || bDidWeMoveMultipleCells)
                    {
                        CActivityLine activityLine = new CActivityLine(Data);
                        activityLine.LoadFromDB(iItemId1, iLineId1, iIndex1);
                        activityLine.iWorkerId = iWorkerId2;
                        int iDuration = activityLine.iDuration;
                        activityLine.dtStart = dStart2;
                        activityLine.iDuration = iDuration;
                        int iRetCode;
                        var vVacancy = activityLine.bVacancy(out iRetCode, iLineId1, iIndex1);
                        // A failure of type OverrideByBlackRoom can still pass. The extra id is
                        // filled from the add line when missing, and the wizard's Block_Room
                        // returning OK turns the check into a success.
                        if (vVacancy == false && iRetCode == (int)eVacancyEngine_RetVal_t.OverrideByBlackRoom)
                        {
                            if (activityLine.iExtraId == 0)
                            {
                                bxAdds oAdds = Data.Adds(activityLine.iItemId, activityLine.iAddsLineId);
                                activityLine.iExtraId = oAdds.iExtraId;
                            } //if
                            VacancyEngine.CActvWizard act = new VacancyEngine.CActvWizard(Data);
                            if (act.Block_Room(ref activityLine) == eVacancyEngine_RetVal_t.OK)
                            {
                                vVacancy = true;
                            } //if
                        } //if

                        if (vVacancy == true)
                        {
                            // After confirmation the line is rewritten, then the board replicates
                            // and raises OnReplBroughtData instead of RefreshTheDisplay.
                            if (Dragger.ShowYesNo(129))
                            {
                                activityLine.InsUpdActivity(iLineId1, iIndex1);
                                Dragger.ReplicateByLast();
                                Dragger.OnReplBroughtData();
                                return;
                            }
                        } 
                        else
                        {
                            // Failed moves show the message for the vacancy code, or the enum name
                            // for codes without one.
                            eVacancyEngine_RetVal_t eRetCode = (eVacancyEngine_RetVal_t)iRetCode;
                            string sMsg = "";
                            switch (eRetCode)
                            {
                                case eVacancyEngine_RetVal_t.OverrideByBlackRoom:
                                    sMsg = Data.Msg(276, Dragger.Lang);
                                    break;
                                case eVacancyEngine_RetVal_t.MaximumQuantity:
                                    sMsg = Data.Msg(200, Dragger.Lang);
                                    break;
                                case eVacancyEngine_RetVal_t.CannotGoBackBefore:
                                    sMsg = eRetCode.ToString();
                                    break;
                                case eVacancyEngine_RetVal_t.NotOverlapByItem:
                                    sMsg = Data.Msg(201, Dragger.Lang);
                                    break;
                                default:
                                    sMsg = eRetCode.ToString();
                                    break;
                            } //switch
                            Dragger.showInfo(sMsg);
                            return;
                        }
                    }
                    else
                    {
                        // Both lines are loaded from the database, because the worker view does
                        // not read activity ids from the cells.
                        CActivityLine activityLine1 = new CActivityLine(Data);
                        activityLine1.LoadFromDB(iItemId1, iLineId1, iIndex1);
                        iActivityId1 = activityLine1.iActivityId;
                        CActivityLine activityLine2 = new CActivityLine(Data);
                        activityLine2.LoadFromDB(iItemId2, iLineId2, iIndex2);
                        iActivityId2 = activityLine2.iActivityId;
                        // The source takes the target's worker and activity but keeps its own
                        // start time dStart1.
                        activityLine1.iWorkerId = iWorkerId2;
                        activityLine1.iActivityId = iActivityId2;
                        int iDuration = activityLine1.iDuration;
                        activityLine1.dtStart = dStart1;
                        activityLine1.iDuration = iDuration;
                        int iRetCode;
                        // The source is checked against the target's line first; only if it fits
                        // is the target given the source's worker, activity and start time and
                        // checked against the source's line.
                        if (activityLine1.bVacancy(out iRetCode, iLineId2))
                        {
                            activityLine2.iWorkerId = iWorkerId1;
                            activityLine2.iActivityId = iActivityId1;
                            iDuration = activityLine2.iDuration;
                            activityLine2.dtStart = dStart2;
                            activityLine2.iDuration = iDuration;
                            if (activityLine2.bVacancy(out iRetCode, iLineId1))
                            {
                                if (Dragger.ShowYesNo(String.Format("{0} - {1}\n{2}", Data.Translate("swap", Dragger.Lang),
                                                                                      Data.Translate("ServiceWorkers", Dragger.Lang),
                                                                                      Data.Msg(129, Dragger.Lang))))
                                {
                                    // switch activities between iLineId1 and iLineId2
                                    activityLine1.iWorkerId = 0;
                                    activityLine1.iActivityId = 0;
                                    int iResult = activityLine1.InsUpdActivity(activityLine2.iAddsLineId);
                                    if (iResult > 0)
                                    {
                                        activityLine2.iWorkerId = 0;
                                        activityLine2.iActivityId = 0;
                                        activityLine2.InsUpdActivity(activityLine1.iAddsLineId);
                                        activityLine1.iWorkerId = iWorkerId2;
                                        activityLine1.iActivityId = iActivityId2;
                                        activityLine1.InsUpdActivity(activityLine2.iAddsLineId);
                                        activityLine2.iWorkerId = iWorkerId1;
                                        activityLine2.iActivityId = iActivityId1;
                                        activityLine2.InsUpdActivity(activityLine1.iAddsLineId);
                                    }
                                    else
                                    {
                                        Dragger.ShowError(12);
                                    }
                                    Dragger.Replicate();
                                    Dragger.OnReplBroughtData();
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // When the source does not fit, only code 3 shows a message; any other
                            // code ends the drop silently.
                            if (iRetCode == 3)
                            {
                                Dragger.showInfo(Data.Msg(200, Dragger.Lang));
                            }
                            return;
                        }
                    }
                }
            }
        }
    }
}
