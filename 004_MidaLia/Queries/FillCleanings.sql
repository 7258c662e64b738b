
/* 0 */
SELECT R.iItemId, R.iOrderId, R.iSubItemId, R.iRoomId, R.iResLineId, ifnull((select min(CT.iCleanId) from CleanTypes CT where CT.iItemId = R.iItemId and CT.bCheckOut = 1), 0) as iCleanId
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
WHERE R.iItemId = @iItemId and O.iLineType = 0 and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and ifnull(R.iLineStatus, 1) = 1 and ifnull(R.iRoomId, 0) > 0
and date(R.dtEnd, '+1 day') = '@dtDate'
UNION
SELECT CL.iItemId, R.iOrderId, R.iSubItemId, CL.iRoomId, R.iResLineId, CL.iCleanId
FROM CleaningsLines CL inner join Reservations R on R.iItemId = CL.iItemId and R.iLineId = CL.iRefLineId
WHERE CL.iItemId = @iItemId and ifnull(CL.iRefType, 0) = 0 and ifnull(CL.iLineStatus, 0) > 0 and date(CL.dtDate) = '@dtDate'
~
/* 1 */
SELECT CM.iItemId, CM.iOrderId, ifnull(R.iSubItemId, 0) as iSubItemId, ifnull(CM.iRoomId, R.iRoomId) as iRoomId, CM.iResLineId, CM.iCleaningId as iCleanId
FROM CleaningsManual CM left join Reservations R on R.iItemId = CM.iItemId and R.iOrderId = CM.iOrderId and R.iLineType = 0 and R.iResLineId = CM.iResLineId
WHERE CM.iItemId = @iItemId and ifnull(CM.bActive, 1) = 1 and date(CM.dtDate) = '@dtDate'
