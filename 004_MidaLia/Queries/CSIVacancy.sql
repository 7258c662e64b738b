
/* 0 */
SELECT R.iItemId, R.iOrderId, R.iLineId, R.iSubItemId, R.iRoomId, R.dtStart, R.dtEnd, dateadd(d, 1, R.dtEnd) as dtCheckOut,
case when ifnull(R.sCheckInTime, '') = '' then ifnull(O.sCheckInTime, '') else R.sCheckInTime end as sCheckInTime,
case when ifnull(R.sCheckOutTime, '') = '' then ifnull(O.sCheckOutTime, '') else R.sCheckOutTime end as sCheckOutTime, 1 as iQty
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
WHERE R.iItemId = @iItemId and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType in (0, 2) and ifnull(R.iLineStatus, 1) = 1
and (@iSubItemId = 0 or R.iSubItemId = @iSubItemId) and R.iOrderId <> @iOrderId and R.iOrderId <> @iOrderId2 and R.iLineId <> @iReservationLineId
and date(R.dtStart) <= '@dtEnd' and (date(R.dtEnd) >= '@dtStart' or (R.dtEnd < R.dtStart and date(R.dtStart) >= '@dtStart'))
ORDER BY R.iSubItemId, R.iRoomId, R.dtStart
