/* 0: orders cancelled (iStatus 0) that were to start in the range */
SELECT O.iItemId, O.iOrderId, O.iLineType, O.dtCreated, O.dtStart, O.dtEnd, ifnull(C.sFullName, '') as sFullName, ifnull(C.sTel1, '') as sTel1, O.cPrice, O.dtUpdate
FROM Orders O left join Clients C on C.iItemId = ifnull(nullif(O.iParentItemId, 0), O.iItemId) and C.iClientId = O.iClientId
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(O.iStatus, 1) = 0 and date(O.dtStart) >= date(@dtStart) and date(O.dtStart) < date(@dtEnd)
ORDER BY O.dtStart, O.iOrderId
