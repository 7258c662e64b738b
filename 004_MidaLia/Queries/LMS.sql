/* 0: last-minute sales: active orders made within seven days of their start, starting in the range */
SELECT O.iItemId, O.iOrderId, O.dtCreated, O.dtStart, O.dtEnd, julianday(date(O.dtStart)) - julianday(date(O.dtCreated)) as iDaysBefore, ifnull(C.sFullName, '') as sFullName, O.cPrice
FROM Orders O left join Clients C on C.iItemId = ifnull(nullif(O.iParentItemId, 0), O.iItemId) and C.iClientId = O.iClientId
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and julianday(date(O.dtStart)) - julianday(date(O.dtCreated)) <= 7
and date(O.dtStart) >= date(@dtStart) and date(O.dtStart) < date(@dtEnd)
ORDER BY O.dtStart, O.iOrderId
