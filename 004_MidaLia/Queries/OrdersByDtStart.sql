/* 0: active orders starting in the range; @iLineType -1 = all kinds, @bNoRoomsOnly = orders without rooms */
SELECT O.iItemId, O.iOrderId, O.iLineType, O.dtCreated, O.dtStart, O.dtEnd, O.iNights, O.iRooms, O.iAdults, O.iChilds, ifnull(C.sFullName, '') as sFullName, ifnull(C.sTel1, '') as sTel1, O.cPrice
FROM Orders O left join Clients C on C.iItemId = ifnull(nullif(O.iParentItemId, 0), O.iItemId) and C.iClientId = O.iClientId
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(O.iStatus, 1) > 0 and (@iLineType < 0 or O.iLineType = @iLineType) and (@bNoRoomsOnly = 0 or ifnull(O.iRooms, 0) = 0)
and date(O.dtStart) >= date(@dtStart) and date(O.dtStart) < date(@dtEnd)
ORDER BY O.dtStart, O.iOrderId
