/*
 * Checks and writes status changes for reservation lines. SetRoomStatus loads the line for
 * check-in and check-out, sets an error code when a check-in has no room (unless the sub-item is a
 * dorm or managed by bed), when check-in is before the start, or when check-out is before the end.
 * It writes the status only while result.bStatus still allows it. SetRoomReceptionStatus checks
 * that the line is active and inside its stay window, or is an outside order, and looks at which
 * reservation the room's reception status currently points to before writing.
 */
using EldeTro;
using EldeTro.Cache;
using RalteRia.Data.Cache;
using System;
using System.Data;

namespace GalvaRix
{
    /// <summary>
    /// SEt room status
    /// </summary>
    public class RoomStatus
    {
        private BCDBInterface _DBInterface;

        public RoomStatus(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }
        public GeneralResponse SetRoomStatus(short iItemId, eOrderLineType_t eOrderType, int iOrderId, int iResLineId, int iReservationLineId, short iRoomStatus, bool bHistory, short iUpdateBy)
        {
            GeneralResponse result = new GeneralResponse();


            // These defaults stay in place when the status is not check-in or check-out, or when
            // the line is not found.
            DateTime iiStart = Convert.ToDateTime("2001-01-01");
            DateTime iiEnd = Convert.ToDateTime("2001-01-01");
            short iiRoomId = 0;
            int iBranchId = 0;

            try
            {
                result.iErr = 0;
                // The reservation line is loaded only for check-in or check-out with a positive
                // line id. If it is null, the assignment throws inside the inner try, and the
                // defaults are kept.
                if ((iRoomStatus == (int)eRoomStatus_t.Checkedin || iRoomStatus == (int)eRoomStatus_t.Checkedout) && iReservationLineId > 0)
                {
                    bxReservations oReservation = _DBInterface.ResLine(iItemId, iReservationLineId);
                    try
                    {
                        iBranchId = oReservation.iSubItemId;
                        iiStart = oReservation.dtStart;
                        iiEnd = oReservation.dtEnd;
                        iiRoomId = oReservation.iRoomId;
                    }
                    catch (Exception) { }
                }
                switch (iRoomStatus)
                {
                    case (int)eRoomStatus_t.Checkedin:
                        {
                            if (iReservationLineId > 0)
                            {
                                // A line without a room is refused unless its sub-item is a dorm
                                // or managed by bed. If the sub-item lookup fails, it counts as
                                // neither.
                                if (iiRoomId <= 0)
                                {
                                    bool bMngByBed = false;
                                    bool bDorm = false;
                                    try
                                    {
                                        bxSubItems oSubItem = _DBInterface.SubItems(iItemId, iBranchId);
                                        bDorm = oSubItem.bDorm;
                                        bMngByBed = oSubItem.bMngByBed;
                                    }
                                    catch (Exception) { }

                                    if (bDorm == false && bMngByBed == false && iiRoomId <= 0)
                                    {
                                        result.iErr = 262;
                                        result.sErrMsg = "NoRoomId";
                                    }
                                }

                                DateTime iiNow = DateTime.Now;
                                // Example: a line starting tomorrow cannot be checked in today.
                                if (result.bStatus && iiStart > iiNow)
                                {
                                    result.iErr = 263;
                                    result.sErrMsg = "Not_CheckIn_FutureDate";
                                }
                            }
                        }
                        break;
                    case (int)eRoomStatus_t.Checkedout:
                        {
                            // This comparison amounts to "end later than the start of today". An
                            // end of exactly today at midnight passes, while a later time or day
                            // is refused.
                            if ((iiEnd.AddDays(1)) > (DateTime.Today.AddDays(1)))
                            {
                                result.iErr = 1148;
                                result.sErrMsg = "Not_CheckOut_FutureDate";
                            }
                        }
                        break;
                }

                if (result.bStatus)
                {
                    // The update is always sent as a Reservation line type.
                    if (!_DBInterface.UpdReservation_iRoomStatus(iItemId, iReservationLineId, eOrderLineType_t.Reservation, iOrderId, iResLineId, iRoomStatus, bHistory, iUpdateBy))
                    {
                        result.iErr = 45;
                        result.sErrMsg = "Action failed!";
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is reported as error -1 together with its message.
                result.iErr = -1;
                result.sErrMsg = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Returns true only when the write ran and succeeded. Statuses other than CheckIn and
        /// CheckOut return false without any change.
        /// </summary>
        public bool SetRoomReceptionStatus(short iItemId, int iReservationsLineId, eRoomReceptionStatus_t eRoomReceptionStatus)
        {
            bool bRet = false;

            try
            {
                short iRoomId = 0;
                short iLineStatus = 0;
                DateTime dtStart = Convert.ToDateTime("2001-01-01");
                DateTime dtEnd = Convert.ToDateTime("2001-01-01");
                bool bOutSideOrder = false;
                int iOrderId = 0;

                if (eRoomReceptionStatus == eRoomReceptionStatus_t.CheckIn || eRoomReceptionStatus == eRoomReceptionStatus_t.CheckOut)
                {
                    bxReservations oReservation = _DBInterface.ResLine(iItemId, iReservationsLineId);
                    try
                    {
                        dtStart = oReservation.dtStart;
                        dtEnd = oReservation.dtEnd;
                        iRoomId = oReservation.iRoomId;
                        iLineStatus = oReservation.iLineStatus;
                        iOrderId = oReservation.iOrderId;
                    }
                    catch (Exception) { }

                    // A start after the end marks the line as an outside order. Otherwise the
                    // order's tariff type decides, and BY_ROOM is used if reading it fails.
                    bOutSideOrder = dtStart > dtEnd;
                    //-------------------------------------------
                    //if order is outside order, there is not reservation, so need to check iTariffType
                    if (!bOutSideOrder)
                    {
                        bxOrders oOrder = _DBInterface.ResHeader(iItemId, iOrderId, 1);
                        eTariffType_t TariffType = eTariffType_t.BY_ROOM;
                        try
                        {
                            TariffType = (eTariffType_t)oOrder.iTariffType;
                        }
                        catch (Exception) { }
                        bOutSideOrder = TariffType == eTariffType_t.OUTSIDE_ORDER;
                    }
                    //-------------------------------------------

                    DateTime iiNow = DateTime.Now;
                    // The change is allowed for an active line whose stay has begun and whose end,
                    // plus one day, is not before today. Example: a stay ending on the 10th can
                    // change through the 11th. An outside order only needs to have started.
                    bool bCan = (iLineStatus == (int)eDbRowStatus_t.Active && ((dtStart <= dtEnd && dtStart <= iiNow && Convert.ToDateTime(iiNow.ToShortDateString()) <= dtEnd.AddDays(1)) || (bOutSideOrder && dtStart <= iiNow)));

                    if (bCan)
                    {
                        DataView dvReceptionStatus = _DBInterface.dsReceptionStatus(iItemId, iRoomId).Tables[0].DefaultView;

                        int iResId = 0;
                        try
                        {
                            // This is the reservation line currently held in the room's reception
                            // status. It becomes 0 when there are no rows or the value cannot be
                            // converted.
                            iResId = Convert.ToInt32(dvReceptionStatus[0]["iReservationsLineId"]);
                        }
                        catch (Exception) { }

                        // If the room already points to this line, the change is allowed.
                        // Otherwise check-in is allowed only when this line starts after the other
                        // line, and check-out stays allowed.
                        if (iResId == iReservationsLineId)
                            bCan = true;
                        else
                        {
                            bxReservations oAnotherReservation = _DBInterface.ResLine(iItemId, iResId);
                            DateTime dtStart2 = Convert.ToDateTime("2001-01-01");
                            DateTime dtEnd2 = Convert.ToDateTime("2001-01-01");
                            short iRoomId2 = 0;
                            short iLineStatus2 = 0;
                            int iOrderId2 = 0;

                            if (eRoomReceptionStatus == eRoomReceptionStatus_t.CheckIn || eRoomReceptionStatus == eRoomReceptionStatus_t.CheckOut)
                            {
                                try
                                {
                                    dtStart2 = oAnotherReservation.dtStart;
                                    dtEnd2 = oAnotherReservation.dtEnd;
                                    iRoomId2 = oAnotherReservation.iRoomId;
                                    iLineStatus2 = oAnotherReservation.iLineStatus;
                                    iOrderId2 = oAnotherReservation.iOrderId;
                                }
                                catch (Exception) { }

                                if (eRoomReceptionStatus == eRoomReceptionStatus_t.CheckIn)
                                    bCan = (dtStart > dtStart2);
                            }
                        }

                        if (bCan)
                        {
                            // The write uses the same moment that the date checks used.
                            bRet = _DBInterface.SetRoomReceptionStatus(iItemId, iReservationsLineId, iRoomId, eRoomReceptionStatus, iiNow);
                        }
                    }
                }
            }
            catch (Exception)
            {
                bRet = false;
            }

            return bRet;
        }
    }
}
