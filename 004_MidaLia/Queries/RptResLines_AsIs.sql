/* 0: an order's room lines as they stand */
SELECT R.iLineId, R.iResLineId, R.dtStart, date(R.dtEnd, '+1 day') as dtCheckOut, ifnull(S.sName, '') as sSIName, R.iRoomId, R.iAdults, R.iChilds, R.iInfants, R.iBoardBase, R.cPrice, R.cDiscount, R.iRoomStatus, R.sRemark
FROM Reservations R left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
WHERE R.iItemId = @iOrderItemId and R.iOrderId = @iOrderId and R.iLineType = @iLineType and ifnull(R.iLineStatus, 1) = 1
ORDER BY R.iResLineId, R.dtStart
