
/* 0 */
SELECT O.iItemId, O.iOrderId, O.iLineType, O.iClientId, ifnull(C.sFullName, '') as sClientName, ifnull(C.sTel1, '') as sTel1, ifnull(C.sEMailAdd, '') as sEmailAdd,
ifnull(min(R.dtStart), O.dtStart) as dtStart, ifnull(dateadd(d, 1, max(R.dtEnd)), O.dtEnd) as dtCheckOut, O.dtCreated, O.iAdults, O.iChilds, O.iInfants, O.cPrice, O.iCurrency, ifnull(O.sRemark, '') as sRemark
FROM Orders O left join Reservations R on R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and R.iLineType = O.iLineType
left join Clients C on C.iItemId = ifnull(O.iParentItemId, O.iItemId) and C.iClientId = O.iClientId
WHERE (O.iItemId = @iItemId or @bHeadOffice = 1) and O.iOrderId = @iOrderId and O.iLineType = @iLineType
GROUP BY O.iItemId, O.iOrderId, O.iLineType, O.iClientId, C.sFullName, C.sTel1, C.sEMailAdd, O.dtCreated, O.iAdults, O.iChilds, O.iInfants, O.cPrice, O.iCurrency, O.sRemark
~
/* 1 */
SELECT R.iLineId, R.iSubItemId, ifnull(S.sName, '') as sSubItemName, R.iRoomId, R.dtStart, R.dtEnd, R.iAdults, R.iChilds, R.iInfants, R.cPrice
FROM Reservations R left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
WHERE R.iItemId = @iItemId and R.iOrderId = @iOrderId and R.iLineType = @iLineType and ifnull(R.iLineStatus, 1) = 1
ORDER BY R.iResLineId
~
/* 2 */
SELECT A.iLineId, A.iExtraId, ifnull(A.sAdds, '') as sAdds, A.iQty, A.cAdds, A.dtValue
FROM Adds A
WHERE A.iItemId = @iItemId and A.iOrderId = @iOrderId and A.iLineType = @iLineType and ifnull(A.iLineStatus, 1) = 1
ORDER BY A.iLineId
~
/* 3: the order's operation remark */
SELECT ifnull(max(R.sOperationRemark), '') as sOperationRemark
FROM Reservations R
WHERE R.iItemId = @iItemId and R.iOrderId = @iOrderId and R.iLineType = @iLineType and ifnull(R.sOperationRemark, '') <> ''
