/* 0: the orders' bills by bill type, for orders starting in the range */
SELECT B.iOrderId, O.dtStart, ifnull(C.sFullName, '') as sFullName, B.iRoomId, ifnull(BT.sDesc, '') as sBill, B.cAmount, B.cOnHotel, B.iWhoPays
FROM OrderBills B inner join Orders O on O.iItemId = B.iItemId and O.iOrderId = B.iOrderId and O.iLineType = 0
left join BillsTypes BT on BT.iItemId = B.iItemId and BT.iBillId = B.iBillId
left join Clients C on C.iItemId = ifnull(nullif(O.iParentItemId, 0), O.iItemId) and C.iClientId = O.iClientId
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(B.iLineStatus, 1) = 1 and date(O.dtStart) >= date(@dtStart) and date(O.dtStart) < date(@dtEnd)
ORDER BY O.dtStart, B.iOrderId
