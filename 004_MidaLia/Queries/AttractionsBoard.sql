
~
~
/* 2 */
SELECT A.iItemId, A.iOrderId, A.iLineType, A.iLineId as iAddsLineId, A.iExtraId, ifnull(A.sAdds, E.sDesc) as sAdds, ifnull(A.iQty, 0) as iAddsQty, ifnull(A.iQty, 0) as iQty, ifnull(A.iLineStatus, 1) as iLineStatus,
O.iClientId, ifnull(O.iAgentId, 0) as iAgentId, ifnull(O.iFlag, 0) as iFlag, case when O.cPrice = 0 or ifnull(O.bPaid, 0) = 1 then 1 else 0 end as bPaid,
ifnull(ACT.iIndex, 0) as iIndex, ifnull(ACT.iRoomStatus, 0) as iRoomStatus, ifnull(ACT.dtStart, A.dtValue) as dtStart, ifnull(ACT.dtEnd, A.dtValue) as dtEnd
FROM Adds A inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType
inner join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId and ifnull(E.bIsActivity, 0) = 1
left join Activities ACT on ACT.iItemId = A.iItemId and ACT.iAddsLineId = A.iLineId
WHERE (A.iItemId = @iItemId or (@bHeadOffice = 1 and A.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(A.iReservationLineId, 0) > 0 and (A.dtRepl >= '@dtRepl' or O.dtRepl >= '@dtRepl') and date(ifnull(ACT.dtEnd, O.dtEnd)) >= '@dtStart'
ORDER BY A.iOrderId, A.iLineId
~
/* 3 */
SELECT A.iItemId, A.iOrderId, A.iLineType, A.iLineId as iAddsLineId, A.iExtraId, ifnull(A.sAdds, E.sDesc) as sAdds, ifnull(A.iQty, 0) as iAddsQty, ifnull(A.iQty, 0) as iQty, ifnull(A.iLineStatus, 1) as iLineStatus,
O.iClientId, ifnull(O.iAgentId, 0) as iAgentId, ifnull(O.iFlag, 0) as iFlag, case when O.cPrice = 0 or ifnull(O.bPaid, 0) = 1 then 1 else 0 end as bPaid,
ifnull(ACT.iIndex, 0) as iIndex, ifnull(ACT.iRoomStatus, 0) as iRoomStatus, ifnull(ACT.dtStart, A.dtValue) as dtStart, ifnull(ACT.dtEnd, A.dtValue) as dtEnd
FROM Adds A inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType
inner join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId and ifnull(E.bIsActivity, 0) = 1
left join Activities ACT on ACT.iItemId = A.iItemId and ACT.iAddsLineId = A.iLineId
WHERE (A.iItemId = @iItemId or (@bHeadOffice = 1 and A.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(A.iReservationLineId, 0) = 0 and (A.dtRepl >= '@dtRepl' or O.dtRepl >= '@dtRepl') and date(ifnull(ACT.dtEnd, O.dtEnd)) >= '@dtStart'
ORDER BY A.iOrderId, A.iLineId
