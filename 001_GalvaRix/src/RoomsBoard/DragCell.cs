/*
 * Carries out a drag-and-drop of a reservation cell on the rooms board, reading and changing data
 * only through the IDragCell in Dragger. Drop first resolves both cells, substituting source data
 * for a parking target and SourceProps for a parked source. It then checks edit permissions, loads
 * stay dates through RoomStartDates and applies dormitory and connected-area rules. Within one
 * rooms element it either moves (or splits and moves) a stay onto a vacant or parking cell, or
 * exchanges it with another occupied stay. Most actions take a local path when IsOffline and a
 * ByLineId path otherwise, then refresh through replication or OnReplBroughtData.
 */
using System;

using types = RalteRia.Data.Types;
using srv = TorteLin.External.Services;

namespace GalvaRix.RoomsBoard
{
    /// <summary>
    /// Holds no state beyond the two cell keys. Dragger must be set before Drop is called, because
    /// every lookup, permission check, message, confirmation and data change goes through it.
    /// </summary>
    public class DragCell
    {
        public IDragCell Dragger { get; set; }

        /// <summary>
        /// Drop acts only when both keys are non-null and differ; otherwise it returns without
        /// doing or showing anything.
        /// </summary>
        public string SourceCell { get; set; }
        public string TargetCell { get; set; }

        /// <summary>
        /// Works in a fixed order: permission, cell resolution, stay dates, dormitory and lock
        /// checks, then one action branch. Each refusal returns early. Some paths end with no
        /// message at all, such as a declined confirmation, a failed action or a drop across rooms
        /// elements.
        /// </summary>
        public void Drop()
        {
            // Read-only users are refused before any cell is looked up, so no other Dragger call
            // happens for them.
            if (Dragger.UserPermission == EldeTro.eUserPermission_t.ReadOnly)
            {
                Dragger.Inform(Dragger.Translate("Access denied"));
                return;
            }

            short iRoomsElementIdSource = 0, iRoomsElementIdTarget = 0;
            // A line id of 0 means the cell holds no reservation line. Later checks test these ids
            // for > 0 or != 0 to tell occupied cells from vacant ones.
            int iRoomId = 0, iSourceRoomId=0, iRsrvRoomsLineIdSource=0, iRsrvRoomsLineIdTarget=0;
            DateTime dtRoomStartTarget = DateTime.MinValue, dtRoomStartSource = DateTime.MinValue;
            DateTime dtGenerationBeginning, dtResGenBeginningTarget = EldeTro.dt.Now();
            DateTime dtCheckIn, dtResCheckInTarget = EldeTro.dt.Now();
            DateTime dtEndTimeTarget, dtResCheckOutTarget, dtSrcStartTime, dtSrcEndTime;
            short iTargetIndex = 0, iSourceIndex = 0, iResTargetIndex=0;
            short iResStaySourceIndex = 0, iReceptionStatus = 0;
            int iRsrvRoomStayNum = 0, iRsrvRoomStayNumTarget = 0;
            int iRoomStayNum = 0, t = 0;
            bool bIsDormitory, bHasMealsSrc = false, bHasMealsTgt = false;
            DateTime dtGenBeginningYear, dtCheckInYear;
            short iTimeDif, iTimeDifSource, iTimeDifTarget;
            bool bIsConnectedArea, bIsConnectedAreaTarget = false;
            bool bTgtParking = false, bSrcMoveToVacant = false;
            bool bMergeDontSplitSrc=false, bMergeDontSplitTgt = false;

            if (TargetCell != null && SourceCell != null && SourceCell != TargetCell)
            {
                // A parking cell has no board coordinates, so CellProps is skipped for it and its
                // data comes later from SourceProps.
                bSrcMoveToVacant = Dragger.IsCellParking(SourceCell);
                if (!bSrcMoveToVacant)
                {
                    var srcProps = Dragger.CellProps(SourceCell);
                    iRoomsElementIdSource = srcProps.Item1;
                    iSourceIndex = srcProps.Item2;
                    // Item3 is the date of the dragged cell. It seeds both the cell date and the
                    // stay start; RoomStartDates later replaces the stay start with the real first
                    // day.
                    dtRoomStartSource = dtGenerationBeginning = srcProps.Item3;
                    iSourceRoomId = srcProps.Item4;
                    iRsrvRoomsLineIdSource = srcProps.Item5;
                }

                bTgtParking = Dragger.IsCellParking(TargetCell);
                if (!bTgtParking)
                {
                    var tgtProps = Dragger.CellProps(TargetCell);
                    iRoomsElementIdTarget = tgtProps.Item1;
                    iTargetIndex = tgtProps.Item2;
                    dtRoomStartTarget = dtResGenBeginningTarget = tgtProps.Item3;
                    iRoomId = tgtProps.Item4;
                    iRsrvRoomsLineIdTarget = tgtProps.Item5;
                }

                // Edit permission is checked only for cells that hold a line. A parked source
                // still has line id 0 at this point, so its check is repeated after SourceProps.
                if (iRsrvRoomsLineIdSource > 0 && !Dragger.HasEdtPermission(iRoomsElementIdSource, iRsrvRoomsLineIdSource))
                {
                    return;
                }
                if (iRsrvRoomsLineIdTarget > 0 && !Dragger.HasEdtPermission(iRoomsElementIdTarget, iRsrvRoomsLineIdTarget))
                {
                    return;
                }

                // A parking target takes the source's element, room, date and index and gets line
                // id 0. The rest of the method then sees a same-element move onto a vacant cell on
                // the same date, and the equal indexes let it pass the connected-area check.
                if (bTgtParking)
                {
                    iRoomsElementIdTarget = iRoomsElementIdSource;
                    iRoomId = iSourceRoomId;
                    dtRoomStartTarget = dtResGenBeginningTarget = dtRoomStartSource;
                    iRsrvRoomsLineIdTarget = 0;                    
                    iTargetIndex = iSourceIndex;
                    iResTargetIndex = 0;
                }
                else if (bSrcMoveToVacant)
                {
                    // A parked source gets its element, room, line, date, index, stay index and
                    // stay number here. Its permission is checked now because the earlier check
                    // saw line id 0.
                    var res = Dragger.SourceProps(SourceCell);
                    iRoomsElementIdSource = res.Item1;
                    iSourceRoomId = res.Item2;
                    iRsrvRoomsLineIdSource = res.Item3;
                    dtRoomStartSource = dtGenerationBeginning = res.Item4;
                    iSourceIndex = res.Item5;
                    iResStaySourceIndex = res.Item6;
                    iRsrvRoomStayNum = res.Item7;
                    if (iRsrvRoomsLineIdSource > 0 && !Dragger.HasEdtPermission(iRoomsElementIdSource, iRsrvRoomsLineIdSource))
                    {
                        return;
                    }
                }

                // A parked source skips CellInfo, so its reception status stays 0 and its stay
                // values come from SourceProps.
                if(!bSrcMoveToVacant)
                {
                    var info = Dragger.CellInfo(iSourceRoomId, iSourceIndex, dtRoomStartSource);
                    iResStaySourceIndex = info.Item1;
                    iRsrvRoomStayNum = info.Item2;
                    iReceptionStatus = info.Item3;
                    iRoomStayNum = info.Item4;
                    bIsConnectedArea = info.Item5;
                }
                if(!bTgtParking)
                {
                    // From the target only the stay index, stay number and connected flag are
                    // used. t holds the target's room stay number, and the target's own
                    // RoomStartDates call replaces it when the target holds a line.
                    var info = Dragger.CellInfo(iRoomId, iTargetIndex, dtRoomStartTarget);
                    iResTargetIndex = info.Item1;
                    iRsrvRoomStayNumTarget = info.Item2;
                    t = info.Item4;
                    bIsConnectedAreaTarget = info.Item5;
                }

                // A parked reservation may only land on a cell without a reservation line;
                // anything else ends the drop silently.
                if(bSrcMoveToVacant && iRsrvRoomsLineIdTarget != 0)
                {
                    return;
                }

                // Stay-level data is keyed by element and reservation stay number.
                // dtGenerationBeginning is the stay's first day, so (dtCheckIn -
                // dtGenerationBeginning).Days + 1 below counts its days inclusive. A null result
                // ends the drop silently, and this call replaces the iRoomStayNum and connected
                // flag taken from CellInfo.
                var rsInfo = Dragger.RoomStartDates(iRoomsElementIdSource, iRsrvRoomStayNum);
                if (rsInfo == null) return;
                iRoomStayNum = rsInfo.Item1;
                dtGenerationBeginning = rsInfo.Item2;
                dtCheckIn = rsInfo.Item3;
                bIsConnectedArea = rsInfo.Item4;
                dtSrcStartTime = rsInfo.Item5;
                dtSrcEndTime = rsInfo.Item6;

                // An occupied target loads its own stay dates through the three-argument overload.
                // Its stay number lands in t, which the exchange branches use as the target side.
                if (iRsrvRoomsLineIdTarget != 0)
                {
                    rsInfo = Dragger.RoomStartDates(iRoomsElementIdTarget, iRsrvRoomsLineIdTarget, iResTargetIndex);
                    t = rsInfo.Item1;
                    dtResGenBeginningTarget = rsInfo.Item2;
                    dtResCheckInTarget = rsInfo.Item3;
                    bIsConnectedAreaTarget = rsInfo.Item4;
                    dtEndTimeTarget = rsInfo.Item5;
                    dtResCheckOutTarget = rsInfo.Item6;
                }
                else
                {
                    // A vacant target gets a landing time of the target date plus the source start
                    // hour. Minutes are dropped because only Hour is added.
                    dtEndTimeTarget = dtResGenBeginningTarget.AddHours(dtSrcStartTime.Hour);
                    // When the dragged cell is not the stay's first day, only the tail from that
                    // day moves, and it keeps the source end time as its checkout.
                    if (dtRoomStartSource != dtGenerationBeginning)
                    {
                        dtCheckInYear = dtCheckIn;
                        iTimeDif = Convert.ToInt16((dtCheckInYear - dtRoomStartSource).Days + 1);
                        dtResCheckOutTarget = dtSrcEndTime;
                    }
                    else
                    {
                        dtGenBeginningYear = dtGenerationBeginning;
                        dtCheckInYear = dtCheckIn;
                        iTimeDif = Convert.ToInt16((dtCheckInYear - dtGenBeginningYear).Days + 1);
                        // Example: a stay from day 10 with dtCheckIn on day 13 gives iTimeDif 4.
                        // Dropped on day 20, checkout is day 24 at the hour of dtSrcEndTime.
                        dtResCheckOutTarget = dtResGenBeginningTarget.AddDays(iTimeDif).AddHours(dtSrcEndTime.Hour);
                    }
                }

                // A dormitory on either side shows a note. The drop does nothing else, because
                // both action blocks below require !bIsDormitory.
                bIsDormitory = Dragger.IsDormatory(iSourceRoomId);
                if(!bIsDormitory)
                {
                    bIsDormitory = Dragger.IsDormatory(iRoomId);
                }
                if (bIsDormitory)
                {
                    Dragger.Note(Dragger.Translate(143));
                }

                // If either stay is in a connected area, only drops that keep the same index pass.
                // Parking drops always keep it, because the target index was copied from the
                // source.
                if ((bIsConnectedArea || bIsConnectedAreaTarget) && iSourceIndex != iTargetIndex)
                {
                    Dragger.Note(Dragger.Translate("room") + " - " + Dragger.Translate("locked"));
                    return;
                }

                // All moving and exchanging needs source and target to share the rooms element id;
                // drops across elements fall through with no action. Parking targets always match,
                // because their id was copied from the source.
                if (iRoomsElementIdSource == iRoomsElementIdTarget)
                {
                    // Move branch: the target has no line, or it is the same line at the same
                    // index. Every path in this branch returns, so the exchange code after it only
                    // sees a different occupied line or the same line at another index.
                    if (!bIsDormitory && (iRsrvRoomsLineIdTarget == 0 || (iRsrvRoomsLineIdSource == iRsrvRoomsLineIdTarget && iSourceIndex == iTargetIndex)))
                    {
                        /****************************************************************************************************************
                         * Code 1.
                         * **************************************************************************************************************/
                        dtGenBeginningYear = dtGenerationBeginning;
                        dtCheckInYear = dtCheckIn;
                        // Counts the whole stay inclusive, e.g. start day 10 and dtCheckIn day 13
                        // give 4.
                        iTimeDif = Convert.ToInt16((dtCheckInYear - dtGenBeginningYear).Days + 1);
                        // A cell dragged from after the stay's first day splits the stay there and
                        // moves only the tail. This is allowed only onto the same date, i.e. a
                        // change of room; any other date gets an Inform and returns.
                        if (dtRoomStartSource != dtGenBeginningYear)
                        {
                            if (dtRoomStartSource == dtRoomStartTarget)
                            {
                                // Meal and activity locks on the source line block the split. Only
                                // the first true flag shows its note, and both are reported before
                                // the return.
                                bMergeDontSplitSrc = Dragger.HasMeals(iRoomsElementIdSource, iRsrvRoomsLineIdSource, iResStaySourceIndex, false);
                                bMergeDontSplitTgt = Dragger.HasActivities(iRoomsElementIdSource, iRsrvRoomsLineIdSource, iResStaySourceIndex, true, false);
                                if (bMergeDontSplitSrc)
                                    Dragger.Note(Dragger.Translate(135));
                                else if (bMergeDontSplitTgt)
                                    Dragger.Note(Dragger.Translate(206));
                                // Recounts to the tail length: start day 10, dtCheckIn day 13,
                                // dragged from day 12 gives (13-12)+1 = 2 days moved.
                                iTimeDif = Convert.ToInt16((dtCheckInYear - dtRoomStartSource).Days + 1);
                                if (bMergeDontSplitSrc || bMergeDontSplitTgt) return;
                                // Despite its name, the flag holds the IsVavcant result for the
                                // tail in the target room from the target date. When it is false,
                                // the return after this block ends the drop without a message.
                                bHasMealsSrc = Dragger.IsVavcant(iRoomsElementIdSource, iRoomStayNum, iRoomId, dtRoomStartTarget, iTimeDif, iTargetIndex);
                                if (bHasMealsSrc)
                                {
                                    /****************************************************************************************************************
                                    * Code 2.
                                    * **************************************************************************************************************/
                                    string sMsg = Dragger.Translate(126); // Do you want to move the whole reservation?
                                    sMsg += "\n" + Dragger.Translate(158);
                                    sMsg += "\n\n" + Dragger.Translate(159);// Click the OK button if you want to do that!

                                    if (!Dragger.Confirm(sMsg)) return;
                                    /****************************************************************************************************************
                                    * Code 3.
                                    * **************************************************************************************************************/
                                    int t2 = 0;
                                    // The stay is split before anything moves. Offline uses
                                    // SplitRoomLocal; online uses IntegritySplitRoom, which also
                                    // receives the reservation stay number. A positive t2
                                    // identifies the split result for the later move or park, and
                                    // a non-positive one stops the drop here.
                                    if(Dragger.IsOffline)
                                    {
                                        t2 = Dragger.SplitRoomLocal(iRoomsElementIdSource, iRsrvRoomsLineIdSource, iSourceRoomId, iResStaySourceIndex, dtGenBeginningYear, iTimeDif, iResStaySourceIndex, dtRoomStartTarget);
                                    }
                                    else
                                    {
                                        t2 = Dragger.IntegritySplitRoom(iRoomsElementIdSource, iRsrvRoomStayNum, iRsrvRoomsLineIdSource, iSourceRoomId, iResStaySourceIndex, dtGenBeginningYear, iTimeDif, iResStaySourceIndex, dtRoomStartTarget);
                                    }
                                    if (t2 <= 0)   return;

                                    // Offline, MoveRoom relocates from dtRoomStartSource for
                                    // iTimeDif days and returns the new stay index and number,
                                    // while a parking target uses ParkRoomLocal. Cleanings are
                                    // then scheduled for both the original stay and the resulting
                                    // stay.
                                    if (Dragger.IsOffline)
                                    {
                                        if (!bTgtParking)
                                        {
                                            var sr = Dragger.MoveRoom(iRoomsElementIdSource, iRoomStayNum, iRsrvRoomsLineIdSource, iSourceRoomId, dtRoomStartSource, iRoomId, iTargetIndex, dtRoomStartTarget, iTimeDif);
                                            iResStaySourceIndex = sr.Item1;
                                            t2 = sr.Item2;
                                        }
                                        else
                                        {
                                            t2 = Dragger.ParkRoomLocal(iRoomsElementIdSource, t2);
                                        }

                                        if (t2 > 0)
                                        {
                                            Dragger.SchedAutoRoomCleanings(iRoomsElementIdSource, iRoomStayNum);
                                            Dragger.SchedAutoRoomCleanings(iRoomsElementIdSource, t2);
                                        }
                                    }
                                    else
                                    {
                                        // Online, the move runs only when ResIntegrityOk holds.
                                        // When it is false, t2 still holds the split result, so
                                        // replication and the status update below still run.
                                        if (!bTgtParking)
                                        {
                                            if (Dragger.ResIntegrityOk(iRoomsElementIdSource))
                                            {
                                                var sr = Dragger.MoveRoomByLineId(iRoomsElementIdSource, t2, iRoomId, iTargetIndex, dtEndTimeTarget, dtResCheckOutTarget);
                                                t2 = sr.Item1;
                                                // A true second item only adds an informational
                                                // note. Item1 alone decides whether the drop
                                                // continues.
                                                if (sr.Item2)
                                                {
                                                    var sNote = Dragger.Translate("Note") + "!\n";
                                                    sNote += Dragger.Translate(2006);
                                                    Dragger.Inform(sNote);
                                                }
                                            }
                                            if (t2 > 0)
                                                Dragger.ReplOnDiferentThread();
                                        }
                                        else
                                        {
                                            // Online parking runs the server ParkRoom first. Only
                                            // on success does ParkRoomLocal mirror it, using the
                                            // same split value as before, not the ParkRoom result.
                                            int tSplit = t2;
                                            t2 = Dragger.ParkRoom(iRoomsElementIdSource, tSplit);
                                            if (t2 > 0)
                                                Dragger.ParkRoomLocal(iRoomsElementIdSource, tSplit);
                                        }
                                    }

                                    if (t2 <= 0) return;
                                    // The resulting stay inherits the source's reception status.
                                    // The day-use handler gets false here, while the whole-stay
                                    // move below passes true.
                                    var rs = new GalvaRix.RoomStatus(Dragger.Data);
                                    rs.SetRoomReceptionStatus(iRoomsElementIdSource, t2, (EldeTro.eRoomReceptionStatus_t)iReceptionStatus);
                                    Dragger.DynamicCheckInOutDayUseHandle(iRoomsElementIdSource, t2, iReceptionStatus, false);
                                    return;
                                }
                                return;
                            }
                            else
                                Dragger.Inform(Dragger.Translate(157) + "\n\n" + Dragger.Translate(159));
                            return;
                        }
                        else
                        {
                            // Dragging the first day moves the whole stay. Overbooking is checked
                            // only when the start date changes, because a same-date move adds no
                            // nights.
                            EldeTro.eOverBooking_t oStatus = EldeTro.eOverBooking_t.OK;
                            if (dtGenerationBeginning == dtResGenBeginningTarget)
                            {
                                oStatus = EldeTro.eOverBooking_t.OK;
                            }
                            else
                            {
                                oStatus = Dragger.OverBookingStatus(iRoomsElementIdSource, dtResGenBeginningTarget, iTimeDif);
                            }

                            // Any status other than NEGATIVE_INVENTORY proceeds.
                            // NEGATIVE_INVENTORY falls through to the note and return after this
                            // block.
                            if (oStatus != EldeTro.eOverBooking_t.NEGATIVE_INVENTORY)
                            {
                                // Both the IsVavcant overload, which also receives the source line
                                // and stay, and the target room's bVacancy must hold. Otherwise an
                                // Inform ends the drop.
                                bHasMealsSrc = Dragger.IsVavcant(iRoomsElementIdSource, iRoomStayNum, iRoomId, dtRoomStartTarget, iTimeDif, iRsrvRoomsLineIdSource, iRoomStayNum, iTargetIndex);
                                if(bHasMealsSrc && Dragger.GetRoom(iRoomsElementIdSource, iRoomId, iTargetIndex).bVacancy)
                                {
                                    /****************************************************************************************************************
                                     * Code 25.
                                     * **************************************************************************************************************/
                                    bool bRoomMealsRmv = false, bActivitiesCancel = false;
                                    var constRemovedMeals = "";
                                    // With an unchanged date and start, the move affects no meals
                                    // or activities, so the checks are skipped.
                                    if (dtGenerationBeginning == dtResGenBeginningTarget && dtGenBeginningYear == dtRoomStartTarget)
                                    {
                                        bRoomMealsRmv = bActivitiesCancel = false;

                                    }
                                    else
                                    {
                                        /****************************************************************************************************************
                                         * Code 26.
                                         * **************************************************************************************************************/
                                        Dragger.HasMeals(iRoomsElementIdSource, iRsrvRoomsLineIdSource, iResStaySourceIndex, false);
                                        // The first call of each pair is made for its effect only,
                                        // and its result is discarded. The second call's result
                                        // decides which warnings are shown.
                                        bRoomMealsRmv = Dragger.HasMeals(iRoomsElementIdSource, iRsrvRoomsLineIdSource, iResStaySourceIndex, true);
                                        Dragger.HasActivities(iRoomsElementIdSource, iRsrvRoomsLineIdSource, iResStaySourceIndex, true, false);
                                        bActivitiesCancel = Dragger.HasActivities(iRoomsElementIdSource, iRsrvRoomsLineIdSource, iResStaySourceIndex, false, true);
                                    }
                                    /****************************************************************************************************************
                                     * Code 27.
                                     * **************************************************************************************************************/

                                    if (bRoomMealsRmv)
                                    {
                                        constRemovedMeals += Dragger.Translate("Note") + "!\n";
                                        constRemovedMeals += Dragger.Translate(356);
                                    }
                                    if (bActivitiesCancel)
                                    {
                                        if (constRemovedMeals.Length > 0) constRemovedMeals += "\n\n";
                                        constRemovedMeals += Dragger.Translate("Note") + "!\n";
                                        constRemovedMeals += Dragger.Translate(357);
                                    }
                                    /****************************************************************************************************************
                                     * Code 28.
                                     * **************************************************************************************************************/
                                    bool bResLocked = true;
                                    // There are two confirmations: the meal/activity warning
                                    // first, where declining ends the drop, then the move
                                    // question. The new start date is appended to the move
                                    // question only when the date changes.
                                    if (constRemovedMeals.Length > 0)
                                    {
                                        if (!Dragger.Confirm(constRemovedMeals))
                                            bResLocked = false;
                                    }
                                    if (!bResLocked) return;
                                    constRemovedMeals = Dragger.Translate(126); //Do you want to move the whole reservation?
                                    /****************************************************************************************************************
                                     *   code 34.
                                     * ***************************************************************************************************************/
                                    if (dtGenerationBeginning != dtResGenBeginningTarget || dtGenBeginningYear != dtRoomStartTarget)
                                    {
                                        constRemovedMeals += "\n\n" + Dragger.Translate(127).Replace("@dtStart", dtRoomStartTarget.ToShortDateString());
                                    }
                                    if (!Dragger.Confirm(constRemovedMeals)) return;
                                    /****************************************************************************************************************
                                     * Code 35.
                                     * **************************************************************************************************************/
                                    int t2=0, t1=0;
                                    // Offline, the whole stay is moved with MoveRoom from
                                    // dtGenerationBeginning, or parked with ParkRoomLocal, and
                                    // then offered a merge. Cleanings go to the merged stay when
                                    // the merge returned a positive value, otherwise to the
                                    // original stay number.
                                    if (Dragger.IsOffline)
                                    {
                                        if (!bTgtParking)
                                        {
                                            t1 = Dragger.MoveRoom(iRoomsElementIdSource, iRoomStayNum, iRsrvRoomsLineIdSource, iSourceRoomId, iResStaySourceIndex, dtGenerationBeginning, iRoomId, iTargetIndex, dtRoomStartTarget, iTimeDif).Item2;
                                        }
                                        else
                                            t1 = Dragger.ParkRoomLocal(iRoomsElementIdSource, iRsrvRoomStayNum);

                                        if (t1 > 0)
                                        {
                                            t2 = Dragger.TryMergeRoom(iRoomsElementIdSource, t1);
                                        }

                                        Dragger.SchedAutoRoomCleanings(iRoomsElementIdSource, t2 > 0 ? t2 : iRoomStayNum);
                                    }
                                    else
                                    {
                                        if (!bTgtParking)
                                        {
                                            if (Dragger.ResIntegrityOk(iRoomsElementIdSource))
                                            {
                                                // Example: target day 20, source start 14:xx, end
                                                // 11:xx, iTimeDif 4 moves the stay to day 20 at
                                                // 14:00 through day 24 at 11:00.
                                                DateTime dtRoomMovingStartTime = dtRoomStartTarget.AddHours(dtSrcStartTime.Hour);
                                                DateTime dtRoomMovingEndTime = dtRoomStartTarget.AddDays(iTimeDif).AddHours(dtSrcEndTime.Hour);

                                                var sr = Dragger.MoveRoomByLineId(iRoomsElementIdSource, iRsrvRoomStayNum, iRoomId, iTargetIndex, dtRoomMovingStartTime, dtRoomMovingEndTime);
                                                t1 = sr.Item1;
                                                if (sr.Item2)
                                                {
                                                    var sMsg = Dragger.Translate("Note") + "!\n";
                                                    sMsg += Dragger.Translate(2006);
                                                    Dragger.Inform(sMsg);
                                                }
                                            }
                                            // Only a successful move is offered a merge, with the
                                            // flag set to true.
                                            if(t1 > 0)
                                                Dragger.UpdReservationTryMergeRoom(iRoomsElementIdSource, t1, true);
                                        }
                                        else
                                        {
                                            // Online parking runs ParkRoom on the server first. On
                                            // success, t1 is replaced by the ParkRoomLocal result
                                            // and the in-memory board is updated too.
                                            t1 = Dragger.ParkRoom(iRoomsElementIdSource, iRsrvRoomStayNum);
                                            if (t1 > 0)
                                            {
                                                t1 = Dragger.ParkRoomLocal(iRoomsElementIdSource, iRsrvRoomStayNum);
                                                Dragger.InMemoryParkRoom(iRoomsElementIdSource, iRsrvRoomStayNum);
                                            }
                                        }
                                    }

                                    // Reception status and day-use handling apply to the moved
                                    // stay t1. A non-positive t1 means the move or park failed,
                                    // and the drop ends silently.
                                    if (t1 <= 0) return;

                                    var rs = new GalvaRix.RoomStatus(Dragger.Data);

                                    rs.SetRoomReceptionStatus(iRoomsElementIdSource, t1, (EldeTro.eRoomReceptionStatus_t)iReceptionStatus);

                                    Dragger.DynamicCheckInOutDayUseHandle(iRoomsElementIdSource, t1, iReceptionStatus, true);

                                    return;
                                }
                                else
                                {
                                    Dragger.Inform(Dragger.Translate(128));
                                    return;
                                }
                            }
                            Dragger.Note(Dragger.Translate(208));
                            return;
                        }
                    }
                    // Exchange section: the target holds another line, or the same line at another
                    // index. Four cases depend on whether each dragged cell is its stay's first
                    // day, and the three involving a later day also need both cells on the same
                    // date. Any other combination, a declined confirmation or a non-positive
                    // exchange result leaves without further action.
                    if (!bIsDormitory)
                    {
                        if (dtRoomStartSource == dtGenerationBeginning && dtRoomStartTarget == dtResGenBeginningTarget)
                        {
                            /****************************************************************************************************************
                            * Code 4.
                            * **************************************************************************************************************/
                            iTimeDifSource = Convert.ToInt16((dtCheckIn - dtGenerationBeginning).Days + 1);
                            iTimeDifTarget = Convert.ToInt16((dtResCheckInTarget - dtResGenBeginningTarget).Days + 1);

                            // With the same start and the same length, each stay would take
                            // exactly the dates the other frees, so the vacancy check is skipped.
                            // Otherwise IsVavcant tests the source stay in the target room, and
                            // then, only if that passes, the target stay in the source room.
                            if (dtGenerationBeginning == dtResGenBeginningTarget && iTimeDifSource == iTimeDifTarget)
                                bHasMealsSrc = bHasMealsTgt = true;
                            else
                            {
                                bHasMealsSrc = bHasMealsTgt = false;
                                bHasMealsSrc = Dragger.IsVavcant(iRoomsElementIdSource, iRoomStayNum, iRoomId, dtGenerationBeginning, iTimeDifSource, iRsrvRoomsLineIdTarget, t, iTargetIndex);
                                if (bHasMealsSrc)
                                {
                                    bHasMealsTgt = Dragger.IsVavcant(iRoomsElementIdSource, t, iSourceRoomId, dtResGenBeginningTarget, iTimeDifTarget, iRsrvRoomsLineIdSource, iRoomStayNum, iSourceIndex);
                                }
                            }

                            if (bHasMealsSrc && bHasMealsTgt)
                            {
                                /****************************************************************************************************************
                                * Code 5.
                                * **************************************************************************************************************/
                                string sMess = Dragger.Translate(147); //Do you want to exchange the reservations?
                                sMess += "\n\n" + Dragger.Translate(161); //Click OK to confirm this!
                                // The offline exchange passes full coordinates and then offers
                                // both stays a merge whatever the result. The online exchange goes
                                // by stay numbers and merges only on success, with true only for
                                // the second stay. On success the board reloads through
                                // OnReplBroughtData.
                                if (Dragger.Confirm(sMess))
                                {
                                    int t3 = 0;


                                    /****************************************************************************************************************
                                   * Code 6.
                                   * **************************************************************************************************************/
                                    if (Dragger.IsOffline)
                                    {
                                        t3 = Dragger.ExchangeBetweenRooms(iRoomsElementIdSource, iRsrvRoomsLineIdSource, iSourceRoomId, iResStaySourceIndex, dtGenerationBeginning, iTimeDifSource, iSourceIndex, iRsrvRoomsLineIdTarget, iRoomId, iResTargetIndex, dtResGenBeginningTarget, iTimeDifTarget, iTargetIndex);
                                        Dragger.TryMergeRoom(iRoomsElementIdSource, iRoomStayNum);
                                        Dragger.TryMergeRoom(iRoomsElementIdSource, t);
                                    }
                                    else
                                    {
                                        t3 = Dragger.ExchangeBetweenRoomsByLineId(iRoomsElementIdSource, iRoomStayNum, t);
                                        if (t3 > 0)
                                        {
                                            Dragger.UpdReservationTryMergeRoom(iRoomsElementIdSource, iRoomStayNum, false);
                                            Dragger.UpdReservationTryMergeRoom(iRoomsElementIdSource, t, true);
                                        }
                                    }
                                    


                                    if (t3 > 0)
                                    {
                                        Dragger.OnReplBroughtData();
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                Dragger.Inform(Dragger.Translate(128) + "\n\n" + Dragger.Translate(161)); // Not Enough Vacancy!
                                return;
                            }
                        }
                        else if (dtRoomStartSource == dtGenerationBeginning && dtRoomStartTarget != dtResGenBeginningTarget && dtRoomStartSource == dtRoomStartTarget)
                        {
                            /****************************************************************************************************************
                            * Code 7.
                            * **************************************************************************************************************/
                            iTimeDifSource = Convert.ToInt16((dtCheckIn - dtGenerationBeginning).Days + 1);
                            iTimeDifTarget = Convert.ToInt16((dtResCheckInTarget - dtRoomStartTarget).Days + 1);
                            bHasMealsSrc = bHasMealsTgt = false;
                            bHasMealsSrc = Dragger.IsVavcant(iRoomsElementIdSource, iRoomStayNum, iRoomId, dtGenerationBeginning, iTimeDifSource, iRsrvRoomsLineIdTarget, t, iTargetIndex);
                            if (bHasMealsSrc)
                            {
                                bHasMealsTgt = Dragger.IsVavcant(iRoomsElementIdSource, iRoomStayNum, iSourceRoomId, dtGenerationBeginning, dtResGenBeginningTarget, iTimeDifTarget, iRsrvRoomsLineIdSource, t, iSourceIndex);
                            }

                            if (bHasMealsSrc && bHasMealsTgt)
                            {
                                /****************************************************************************************************************
                                * Code 8.
                                * **************************************************************************************************************/
                                string sMess = Dragger.Translate(147); //Do you want to exchange the reservations?
                                sMess += "\n" + Dragger.Translate(158);
                                sMess += "\n\n" + Dragger.Translate(159); // Click the OK button if you want to do that!
                                if (Dragger.Confirm(sMess))
                                {
                                    /****************************************************************************************************************
                                    * Code 9.
                                    * **************************************************************************************************************/
                                    bHasMealsSrc = Dragger.HasMeals(iRoomsElementIdTarget, iRsrvRoomsLineIdTarget, iResTargetIndex, false);
                                    bHasMealsTgt = Dragger.HasActivities(iRoomsElementIdTarget, iRsrvRoomsLineIdTarget, iResTargetIndex, true, false);
                                    if (bHasMealsSrc)
                                    {
                                        Dragger.Note(Dragger.Translate(162));
                                        return;
                                    }
                                    if (bHasMealsTgt)
                                    {
                                        Dragger.Note(Dragger.Translate(207));
                                        return;
                                    }
                                    // The target is split at dtRoomStartTarget, and the split
                                    // result t3 is passed into the exchange as the target side.
                                    // The offline exchange takes both element ids; the online one
                                    // pairs t3 with the source stay number.
                                    int t3 = 0;
                                    if (Dragger.IsOffline)
                                    {
                                        t3 = Dragger.SplitRoomLocal(iRoomsElementIdTarget, iRsrvRoomsLineIdTarget, iRoomId, iResTargetIndex, dtResGenBeginningTarget, iTimeDifTarget, iResTargetIndex, dtRoomStartTarget);
                                    }
                                    else
                                    {
                                        t3 = Dragger.SplitRoom(iRoomsElementIdTarget, iRsrvRoomStayNumTarget, iRsrvRoomsLineIdTarget, iRoomId, iResTargetIndex, dtResGenBeginningTarget, iTargetIndex, iTimeDifTarget, dtRoomStartTarget);
                                    }
                                    if (Dragger.IsOffline)
                                    {
                                        t3 = Dragger.ExchangeBetweenRooms(iRoomsElementIdSource, iRoomsElementIdTarget, t3, iRsrvRoomsLineIdSource, iSourceRoomId, iResStaySourceIndex, dtGenerationBeginning, iTimeDifSource, iSourceIndex, iRsrvRoomsLineIdTarget, iRoomId, dtResGenBeginningTarget, iTimeDifTarget, iTargetIndex);
                                    }
                                    else
                                    {
                                        t3 = Dragger.ExchangeBetweenRoomsByLineId(iRoomsElementIdSource, iRoomStayNum, t3);
                                        if (t3 > 0)
                                        {
                                            Dragger.ReplOnDiferentThread();
                                        }
                                    }
                                    if (t3 > 0)
                                    {
                                        Dragger.OnReplBroughtData();
                                        return;
                                    }
                                }

                            }
                            else
                            {
                                Dragger.Inform(Dragger.Translate(128)); // Not Enough Vacancy!
                                return;
                            }
                        }
                        else if (dtRoomStartSource != dtGenerationBeginning && dtRoomStartTarget == dtResGenBeginningTarget && dtRoomStartSource == dtRoomStartTarget)
                        {
                            /****************************************************************************************************************
                            * Code 10.
                            * **************************************************************************************************************/
                            iTimeDifSource = Convert.ToInt16((dtCheckIn - dtRoomStartSource).Days + 1);
                            iTimeDifTarget = Convert.ToInt16((dtResCheckInTarget - dtResGenBeginningTarget).Days + 1);
                            if (iTimeDifSource == iTimeDifTarget)
                            {
                                bHasMealsSrc = bHasMealsTgt = true;
                            }
                            else
                            {
                                bHasMealsSrc = Dragger.IsVavcant(iRoomsElementIdSource, iRoomStayNum, iRoomId, dtGenerationBeginning, iTimeDifSource, iRsrvRoomsLineIdTarget, t, iTargetIndex);
                                if (bHasMealsSrc)
                                    bHasMealsTgt = Dragger.IsVavcant(iRoomsElementIdSource, t, iSourceRoomId, dtResGenBeginningTarget, dtGenerationBeginning, iTimeDifTarget, iRsrvRoomsLineIdSource, iRoomStayNum, iSourceIndex);
                            }
                            if (bHasMealsSrc && bHasMealsTgt)
                            {
                                /****************************************************************************************************************
                                * Code 11.
                                * **************************************************************************************************************/
                                string sMess = Dragger.Translate(147); //Do you want to exchange the reservations?
                                sMess += "\n" + Dragger.Translate(158);
                                sMess += "\n\n" + Dragger.Translate(159); //Click the OK button if you want to do that!
                                if (Dragger.Confirm(sMess))
                                {
                                    // Locks are checked on the source line only, because only the
                                    // source is split. The note for the first lock found ends the
                                    // drop.
                                    bHasMealsSrc = Dragger.HasMeals(iRoomsElementIdSource, iRsrvRoomsLineIdSource, iResStaySourceIndex, false);
                                    bHasMealsTgt = Dragger.HasActivities(iRoomsElementIdSource, iRsrvRoomsLineIdSource, iResStaySourceIndex, true, false);
                                    if (bHasMealsSrc)
                                    {
                                        /****************************************************************************************************************
                                      * Code 12.
                                      * **************************************************************************************************************/
                                        Dragger.Note(Dragger.Translate(162)); // Meals is locked
                                        return;
                                    }
                                    else if (bHasMealsTgt)
                                    {
                                        /****************************************************************************************************************
                                        * Code 13.
                                        * **************************************************************************************************************/
                                        Dragger.Note(Dragger.Translate(207)); //The Activities of this reservation is Inter Locked, cannot be moved.
                                        return;
                                    }
                                    else
                                    {
                                        /****************************************************************************************************************
                                        * Code 14.
                                        * **************************************************************************************************************/
                                        int t3 = 0;
                                        // The source tail from the split, t3, is exchanged with
                                        // the target stay t. Online replication is started only
                                        // when the exchange succeeded.
                                        if (Dragger.IsOffline)
                                        {
                                            t3 = Dragger.SplitRoomLocal(iRoomsElementIdSource, iRsrvRoomsLineIdSource, iSourceRoomId, iResStaySourceIndex, dtGenerationBeginning, iTimeDifSource, iResStaySourceIndex, dtRoomStartTarget);
                                        }
                                        else
                                        {
                                            t3 = Dragger.SplitRoom(iRoomsElementIdSource, iRsrvRoomStayNum, iRsrvRoomsLineIdSource, iSourceRoomId, iResStaySourceIndex, dtGenerationBeginning, iSourceIndex, iTimeDifSource, dtRoomStartTarget);
                                        }
                                        if (Dragger.IsOffline)
                                        {
                                            t3 = Dragger.ExchangeBetweenRooms(iRoomsElementIdSource, iRoomsElementIdTarget, t3, iRsrvRoomsLineIdSource, iSourceRoomId, iResStaySourceIndex, dtGenerationBeginning, iTimeDifSource, iSourceIndex, iRsrvRoomsLineIdTarget, iRoomId, dtResGenBeginningTarget, iTimeDifTarget, iTargetIndex);
                                        }
                                        else
                                        {
                                            t3 = Dragger.ExchangeBetweenRoomsByLineId(iRoomsElementIdSource, t3, t);
                                            if (t3>0)
                                            {
                                                Dragger.ReplOnDiferentThread();
                                            }
                                        }
                                        if (t3 > 0)
                                        {
                                            Dragger.OnReplBroughtData();
                                            return;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Dragger.Inform(Dragger.Translate(128)); // Not Enough Vacancy!
                                return;
                            }
                        }
                        else if (dtRoomStartSource != dtGenerationBeginning && dtRoomStartTarget != dtResGenBeginningTarget && dtRoomStartSource == dtRoomStartTarget)
                        {
                            /****************************************************************************************************************
                            * Code 15.
                            * **************************************************************************************************************/
                            iTimeDifSource = Convert.ToInt16((dtCheckIn - dtRoomStartSource).Days + 1);
                            iTimeDifTarget = Convert.ToInt16((dtResCheckInTarget - dtRoomStartTarget).Days + 1);
                            if (iTimeDifSource != iTimeDifTarget)
                            {
                                bHasMealsSrc = Dragger.IsVavcant(iRoomsElementIdSource, iRoomStayNum, iRoomId, dtGenerationBeginning, iTimeDifSource, iRsrvRoomsLineIdTarget, t, iTargetIndex);
                                if (bHasMealsSrc)
                                {
                                    bHasMealsTgt = Dragger.IsVavcant(iRoomsElementIdSource, t, iSourceRoomId, dtResGenBeginningTarget, dtGenerationBeginning, iTimeDifTarget, iRsrvRoomsLineIdSource, iRoomStayNum, iSourceIndex);
                                }
                            }
                            else
                            {
                                bHasMealsSrc = bHasMealsTgt = true;
                            }

                            if (bHasMealsSrc && bHasMealsTgt)
                            {
                                /****************************************************************************************************************
                                * Code 16.
                                * **************************************************************************************************************/
                                string sMess = Dragger.Translate(147); //Do you want to exchange the reservations?
                                sMess += "\n" + Dragger.Translate(158);
                                sMess += "\n\n" + Dragger.Translate(159); //Click the OK button if you want to do that!
                                if (Dragger.Confirm(sMess))
                                {
                                    // Both lines are checked. The target is consulted only for a
                                    // flag the source left false, so the meal lock takes
                                    // precedence and only one note appears.
                                    bHasMealsSrc = Dragger.HasMeals(iRoomsElementIdSource, iRsrvRoomsLineIdSource, iResStaySourceIndex, false);
                                    bHasMealsTgt = Dragger.HasActivities(iRoomsElementIdSource, iRsrvRoomsLineIdSource, iResStaySourceIndex, true, false);
                                    if (!bHasMealsSrc)
                                    {
                                        bHasMealsSrc = Dragger.HasMeals(iRoomsElementIdTarget, iRsrvRoomsLineIdTarget, iResTargetIndex, false);
                                    }
                                    if (!bHasMealsTgt)
                                    {
                                        bHasMealsTgt = Dragger.HasActivities(iRoomsElementIdTarget, iRsrvRoomsLineIdTarget, iResTargetIndex, true, false);
                                    }
                                    if (bHasMealsSrc)
                                    {
                                        /****************************************************************************************************************
                                        * Code 17.
                                        * **************************************************************************************************************/
                                        Dragger.Note(Dragger.Translate(162)); // Meals is locked
                                        return;
                                    }
                                    else if (bHasMealsTgt)
                                    {
                                        /****************************************************************************************************************
                                        * Code 18.
                                        * **************************************************************************************************************/
                                        Dragger.Note(Dragger.Translate(207)); //The Activities of this reservation is Inter Locked, cannot be moved.
                                        return;
                                    }
                                    else
                                    {

                                        /****************************************************************************************************************
                                        * Code 19.
                                        * **************************************************************************************************************/
                                        if (Dragger.IsOffline)
                                        {
                                            // Splitting overwrites iRoomStayNum and t with the
                                            // split results, so the exchange and both merges below
                                            // act on the tails, not on the original stays.
                                            iRoomStayNum = Dragger.SplitRoomLocal(iRoomsElementIdSource, iRsrvRoomsLineIdSource, iSourceRoomId, iResStaySourceIndex, dtGenerationBeginning, iTimeDifSource, iResStaySourceIndex, dtRoomStartTarget);
                                            t = Dragger.SplitRoomLocal(iRoomsElementIdTarget, iRsrvRoomsLineIdTarget, iRoomId, iResTargetIndex, dtResGenBeginningTarget, iTimeDifTarget, iResTargetIndex, dtRoomStartTarget);
                                            // The two split-off tails trade rooms, then each is offered a merge.
                                            int t4 = Dragger.ExchangeBetweenRooms(iRoomsElementIdSource, iRoomStayNum, t);
                                            Dragger.TryMergeRoom(iRoomsElementIdSource, iRoomStayNum);
                                            Dragger.TryMergeRoom(iRoomsElementIdSource, t);
                                            if (t4 > 0)
                                            {
                                                Dragger.OnReplBroughtData();
                                            }
                                            return;
                                        }
                                        // Online, both stays split and then exchange by stay
                                        // number. Both tails are offered a merge with false
                                        // whatever the result, while replication and reload follow
                                        // only a successful exchange.
                                        iRoomStayNum = Dragger.SplitRoom(iRoomsElementIdSource, iRsrvRoomStayNum, iRsrvRoomsLineIdSource, iSourceRoomId, iResStaySourceIndex, dtGenerationBeginning, iSourceIndex, iTimeDifSource, dtRoomStartTarget);
                                        t = Dragger.SplitRoom(iRoomsElementIdTarget, iRsrvRoomStayNumTarget, iRsrvRoomsLineIdTarget, iRoomId, iResTargetIndex, dtResGenBeginningTarget, iTargetIndex, iTimeDifTarget, dtRoomStartTarget);

                                        int t3 = Dragger.ExchangeBetweenRoomsByLineId(iRoomsElementIdSource, iRoomStayNum, t);
                                        Dragger.UpdReservationTryMergeRoom(iRoomsElementIdSource, iRoomStayNum, false);
                                        Dragger.UpdReservationTryMergeRoom(iRoomsElementIdSource, t, false);
                                        if (t3 > 0)
                                        {
                                            Dragger.ReplOnDiferentThread();
                                        }
                                        if (t3 > 0)
                                        {
                                            Dragger.OnReplBroughtData();
                                            return;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Dragger.Inform(Dragger.Translate(128)); // Not Enough Vacancy!
                                return;
                            }
                        }
                    }
                }
            }
        }
    }
}
