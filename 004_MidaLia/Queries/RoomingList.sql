/* 0: an order's rooming list: the guests written per room line */
SELECT R.iResLineId, ifnull(S.sName, '') as sSIName, R.iRoomId, R.dtStart, date(R.dtEnd, '+1 day') as dtCheckOut, ifnull(RL.sClientName, '') as sClientName, ifnull(RL.bStaff, 0) as bStaff
FROM Reservations R left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join RoomingList RL on RL.iItemId = R.iItemId and RL.iReservationsLineId = R.iLineId
WHERE R.iItemId = @iOrderItemId and R.iOrderId = @iOrderId and R.iLineType = @iLineType and ifnull(R.iLineStatus, 1) = 1
ORDER BY R.iResLineId
