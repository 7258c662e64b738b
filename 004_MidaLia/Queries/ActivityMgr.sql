
/* 0 */
SELECT ACT.iItemId, ACT.iAddsLineId, ACT.iIndex, ACT.iActivityItemId, ACT.iActivityId, ACT.iWorkerId, ACT.iTreatId, ACT.iQty, ACT.dtStart, ACT.dtEnd,
case when ACT.iAddsLineId = @iAddsLineId then 1 else 0 end as bThisOne
FROM Activities ACT inner join Adds A on A.iItemId = ACT.iItemId and A.iLineId = ACT.iAddsLineId
WHERE (ACT.iItemId = @iItemId or (@bHeadOffice = 1 and ACT.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and A.iExtraId = @iExtraId and ifnull(ACT.iStatus, 1) > 0
and ACT.dtStart < '@dtEnd' and ACT.dtEnd > '@dtStart'
ORDER BY ACT.dtStart
~
~
/* 2 */
SELECT A.iItemId, A.iOrderId, A.iLineType, A.iLineId as iAddsLineId, A.iExtraId, A.iQty, A.iQty as iAddsQty, ifnull(E.sDesc, '') as sExtraDesc, ifnull(E.iDeptId, 0) as iDeptId,
O.dtStart, O.dtEnd, case when A.iClientId > 0 then A.iClientId else O.iClientId end as iClientId, ifnull((select C.sFullName from Clients C where C.iClientId = case when A.iClientId > 0 then A.iClientId else O.iClientId end and C.iItemId in (O.iItemId, O.iParentItemId)), '') as sClientName, '' as sTels, 0 as bVIP, ifnull(A.sRemark, '') as sAddsRemark
FROM Adds A inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType
inner join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId
WHERE (A.iItemId = @iItemId or (@bHeadOffice = 1 and A.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and ifnull(A.iLineStatus, 1) = 1 and ifnull(E.bTiming, 0) = 1
and (@iDeptId = 0 or E.iDeptId = @iDeptId) and O.iClientId <> @iWalkInCustomer and date(O.dtEnd) >= '@dtNow'
and date(case when A.dtValue is null or A.dtValue < '2001-01-01' then O.dtStart else A.dtValue end) >= '@dtStart'
and date(case when A.dtValue is null or A.dtValue < '2001-01-01' then O.dtStart else A.dtValue end) < '@dtEnd'
and not exists (select 1 from Activities ACT where ACT.iItemId = A.iItemId and ACT.iAddsLineId = A.iLineId and ifnull(ACT.iStatus, 1) > 0)
ORDER BY O.iOrderId
~
~
~
~
/* 6 */
SELECT ACT.iWorkerId, 0 as iVacancy
FROM Activities ACT
WHERE (ACT.iItemId = @iItemId or (@bHeadOffice = 1 and ACT.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(ACT.iStatus, 1) > 0 and not (ACT.iAddsLineId = @iAddsLineId and ACT.iIndex = @iIndex)
and substr(ACT.dtStart, 1, 16) <= '@dtDate' and substr(ACT.dtEnd, 1, 16) > '@dtDate'
~
/* 7 */
SELECT ACT.iItemId, A.iOrderId, A.iLineType, ACT.iAddsLineId, ACT.iIndex, ACT.iActivityItemId, ACT.iActivityId, ACT.iTreatId, ACT.iWorkerId, A.iExtraId,
ACT.iQty, A.iQty as iAddsQty, ACT.dtStart, ACT.dtEnd, O.dtStart as dtOrderStart, O.dtEnd as dtOrderEnd, ifnull(ACT.iRoomStatus, 0) as iRoomStatus,
ifnull(ACT.iStatus, 0) as iACT_Status, ifnull(A.iLineStatus, 0) as iAdds_LineStatus, ifnull(A.iStatus, 0) as iAdds_Status, ifnull(A.iLineStatus, 0) as iLineStatus,
ifnull(A.bCoupon, 0) as bCoupon, ifnull(A.bCouponRecieved, 0) as bCouponRecieved, 0 as bPaid, ifnull(A.cAdds, 0) as cPrice,
ifnull(A.iReservationLineId, 0) as iReservationLineId, ifnull(A.iRoomId, 0) as iRoomId, ifnull(A.iSubItemId, 0) as iSubItemId,
case when A.iClientId > 0 then A.iClientId else O.iClientId end as iClientId, ifnull((select C.sFullName from Clients C where C.iClientId = case when A.iClientId > 0 then A.iClientId else O.iClientId end and C.iItemId in (O.iItemId, O.iParentItemId)), '') as sClientName, '' as sTels, 0 as bVIP,
ifnull(E.sDesc, '') as sExtraDesc, ifnull(E.iDeptId, 0) as iDeptId, ifnull(AT.sDesc, '') as sActivityDesc, ifnull(AT.iType, 0) as iActivityType, ifnull(AT.iSort, 0) as iSort,
ifnull(TT.sDesc, '') as sTreatDesc, ifnull(TT.sColor, '') as sTreatColor, ifnull(W.sName, '') as sWorkerName, ifnull(W.sColor, '') as sWorkerColor,
ifnull(W.sName, '') as sAttendantName, ifnull(W.sColor, '') as sAttendantColor, case when ifnull(W.sColor, '') = '' then 0 else 1 end as bAttendantColor,
ifnull(ACT.sRemark, '') as sRemark, ifnull(A.sRemark, '') as sAddsRemark, ifnull(ACT.sGuestName, '') as sGuestName,
ifnull(O.iOTH_HU, 0) as iOTH_HU, ifnull(O.iFlag, 0) as iOrderFlag, datediff(hh, ACT.dtStart, ACT.dtEnd) as iHourDiff
FROM Activities ACT inner join Adds A on A.iItemId = ACT.iItemId and A.iLineId = ACT.iAddsLineId
inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType
left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId
left join ActivitiesTypes AT on AT.iItemId = ACT.iActivityItemId and AT.iActivityId = ACT.iActivityId
left join ActvTreatTypes TT on TT.iItemId = ACT.iActivityItemId and TT.iTreatId = ACT.iTreatId
left join ServiceWorkers W on W.iItemId = ACT.iActivityItemId and W.iWorkerId = ACT.iWorkerId
left join Reservations R on R.iItemId = A.iItemId and R.iLineId = A.iReservationLineId
WHERE (ACT.iItemId = @iItemId or (@bHeadOffice = 1 and ACT.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(ACT.iStatus, 1) > 0 and A.iReservationLineId > 0 and date(ACT.dtStart) between '@dtStart' and '@dtEnd'
UNION
SELECT ACT.iItemId, A.iOrderId, A.iLineType, ACT.iAddsLineId, ACT.iIndex, ACT.iActivityItemId, ACT.iActivityId, ACT.iTreatId, ACT.iWorkerId, A.iExtraId,
ACT.iQty, A.iQty as iAddsQty, ACT.dtStart, ACT.dtEnd, O.dtStart as dtOrderStart, O.dtEnd as dtOrderEnd, ifnull(ACT.iRoomStatus, 0) as iRoomStatus,
ifnull(ACT.iStatus, 0) as iACT_Status, ifnull(A.iLineStatus, 0) as iAdds_LineStatus, ifnull(A.iStatus, 0) as iAdds_Status, ifnull(A.iLineStatus, 0) as iLineStatus,
ifnull(A.bCoupon, 0) as bCoupon, ifnull(A.bCouponRecieved, 0) as bCouponRecieved, 0 as bPaid, ifnull(A.cAdds, 0) as cPrice,
ifnull(A.iReservationLineId, 0) as iReservationLineId, ifnull(A.iRoomId, 0) as iRoomId, ifnull(A.iSubItemId, 0) as iSubItemId,
case when A.iClientId > 0 then A.iClientId else O.iClientId end as iClientId, ifnull((select C.sFullName from Clients C where C.iClientId = case when A.iClientId > 0 then A.iClientId else O.iClientId end and C.iItemId in (O.iItemId, O.iParentItemId)), '') as sClientName, '' as sTels, 0 as bVIP,
ifnull(E.sDesc, '') as sExtraDesc, ifnull(E.iDeptId, 0) as iDeptId, ifnull(AT.sDesc, '') as sActivityDesc, ifnull(AT.iType, 0) as iActivityType, ifnull(AT.iSort, 0) as iSort,
ifnull(TT.sDesc, '') as sTreatDesc, ifnull(TT.sColor, '') as sTreatColor, ifnull(W.sName, '') as sWorkerName, ifnull(W.sColor, '') as sWorkerColor,
ifnull(W.sName, '') as sAttendantName, ifnull(W.sColor, '') as sAttendantColor, case when ifnull(W.sColor, '') = '' then 0 else 1 end as bAttendantColor,
ifnull(ACT.sRemark, '') as sRemark, ifnull(A.sRemark, '') as sAddsRemark, ifnull(ACT.sGuestName, '') as sGuestName,
ifnull(O.iOTH_HU, 0) as iOTH_HU, ifnull(O.iFlag, 0) as iOrderFlag, datediff(hh, ACT.dtStart, ACT.dtEnd) as iHourDiff
FROM Activities ACT inner join Adds A on A.iItemId = ACT.iItemId and A.iLineId = ACT.iAddsLineId
inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType
left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId
left join ActivitiesTypes AT on AT.iItemId = ACT.iActivityItemId and AT.iActivityId = ACT.iActivityId
left join ActvTreatTypes TT on TT.iItemId = ACT.iActivityItemId and TT.iTreatId = ACT.iTreatId
left join ServiceWorkers W on W.iItemId = ACT.iActivityItemId and W.iWorkerId = ACT.iWorkerId
WHERE (ACT.iItemId = @iItemId or (@bHeadOffice = 1 and ACT.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(ACT.iStatus, 1) > 0 and ifnull(A.iReservationLineId, 0) = 0 and date(ACT.dtStart) between '@dtStart' and '@dtEnd' 
~
/* 8 */
SELECT min(ACT.dtStart) as dtStart, max(ACT.dtEnd) as dtEnd
FROM Activities ACT
WHERE (ACT.iItemId = @iItemId or (@bHeadOffice = 1 and ACT.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(ACT.iStatus, 1) > 0 and date(ACT.dtStart) = '@dtDate'
GROUP BY ACT.iItemId
~
~
/* 10 */
SELECT min(datediff(mi, ACT.dtStart, ACT.dtEnd)) as iMinutes
FROM Activities ACT
WHERE (ACT.iItemId = @iItemId or (@bHeadOffice = 1 and ACT.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(ACT.iStatus, 1) > 0 and date(ACT.dtStart) = '@dtDate' and ACT.dtEnd > ACT.dtStart
GROUP BY ACT.iItemId
~
~
/* 12 */
SELECT ACT.iItemId, A.iOrderId, A.iLineType, ACT.iAddsLineId, ACT.iIndex, ACT.iActivityItemId, ACT.iActivityId, ACT.iTreatId, ACT.iWorkerId, A.iExtraId,
ACT.iQty, A.iQty as iAddsQty, ACT.dtStart, ACT.dtEnd, O.dtStart as dtOrderStart, O.dtEnd as dtOrderEnd, ifnull(ACT.iRoomStatus, 0) as iRoomStatus,
ifnull(ACT.iStatus, 0) as iACT_Status, ifnull(A.iLineStatus, 0) as iAdds_LineStatus, ifnull(A.iStatus, 0) as iAdds_Status, ifnull(A.iLineStatus, 0) as iLineStatus,
ifnull(A.bCoupon, 0) as bCoupon, ifnull(A.bCouponRecieved, 0) as bCouponRecieved, 0 as bPaid, ifnull(A.cAdds, 0) as cPrice,
ifnull(A.iReservationLineId, 0) as iReservationLineId, ifnull(A.iRoomId, 0) as iRoomId, ifnull(A.iSubItemId, 0) as iSubItemId,
case when A.iClientId > 0 then A.iClientId else O.iClientId end as iClientId, ifnull((select C.sFullName from Clients C where C.iClientId = case when A.iClientId > 0 then A.iClientId else O.iClientId end and C.iItemId in (O.iItemId, O.iParentItemId)), '') as sClientName, '' as sTels, 0 as bVIP,
ifnull(E.sDesc, '') as sExtraDesc, ifnull(E.iDeptId, 0) as iDeptId, ifnull(AT.sDesc, '') as sActivityDesc, ifnull(AT.iType, 0) as iActivityType, ifnull(AT.iSort, 0) as iSort,
ifnull(TT.sDesc, '') as sTreatDesc, ifnull(TT.sColor, '') as sTreatColor, ifnull(W.sName, '') as sWorkerName, ifnull(W.sColor, '') as sWorkerColor,
ifnull(W.sName, '') as sAttendantName, ifnull(W.sColor, '') as sAttendantColor, case when ifnull(W.sColor, '') = '' then 0 else 1 end as bAttendantColor,
ifnull(ACT.sRemark, '') as sRemark, ifnull(A.sRemark, '') as sAddsRemark, ifnull(ACT.sGuestName, '') as sGuestName,
ifnull(O.iOTH_HU, 0) as iOTH_HU, ifnull(O.iFlag, 0) as iOrderFlag, datediff(hh, ACT.dtStart, ACT.dtEnd) as iHourDiff
FROM Activities ACT inner join Adds A on A.iItemId = ACT.iItemId and A.iLineId = ACT.iAddsLineId
inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType
left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId
left join ActivitiesTypes AT on AT.iItemId = ACT.iActivityItemId and AT.iActivityId = ACT.iActivityId
left join ActvTreatTypes TT on TT.iItemId = ACT.iActivityItemId and TT.iTreatId = ACT.iTreatId
left join ServiceWorkers W on W.iItemId = ACT.iActivityItemId and W.iWorkerId = ACT.iWorkerId
WHERE (ACT.iItemId = @iItemId or (@bHeadOffice = 1 and ACT.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iLineType = 0 and ifnull(ACT.iStatus, 1) > 0 and ifnull(A.iLineStatus, 1) = 1
and ACT.dtStart < '@dtEnd' and ACT.dtEnd > '@dtStart'
/*ForBoardOnly and (@iDeptId = 0 or E.iDeptId = @iDeptId) ForBoardOnly*/
/*ForWorkersBoard and ACT.iWorkerId > 0 ForWorkersBoard*/
ORDER BY ACT.dtStart
~
/* 13 (callers sort: CStatRpts.ActivitiesByDateAndOccByDay appends its ORDER BY, CStatRpts.ActivitiesGroupedAndOcc sorts the view) */
SELECT ACT.iItemId, A.iOrderId, A.iLineType, ACT.iAddsLineId, ACT.iIndex, ACT.iActivityItemId, ACT.iActivityId, ACT.iTreatId, ACT.iWorkerId, A.iExtraId,
ACT.iQty, A.iQty as iAddsQty, ACT.dtStart, ACT.dtEnd, O.dtStart as dtOrderStart, O.dtEnd as dtOrderEnd, ifnull(ACT.iRoomStatus, 0) as iRoomStatus,
ifnull(ACT.iStatus, 0) as iACT_Status, ifnull(A.iLineStatus, 0) as iAdds_LineStatus, ifnull(A.iStatus, 0) as iAdds_Status, ifnull(A.iLineStatus, 0) as iLineStatus,
ifnull(A.bCoupon, 0) as bCoupon, ifnull(A.bCouponRecieved, 0) as bCouponRecieved, 0 as bPaid, ifnull(A.cAdds, 0) as cPrice,
ifnull(A.iReservationLineId, 0) as iReservationLineId, ifnull(A.iRoomId, 0) as iRoomId, ifnull(A.iSubItemId, 0) as iSubItemId,
case when A.iClientId > 0 then A.iClientId else O.iClientId end as iClientId, ifnull((select C.sFullName from Clients C where C.iClientId = case when A.iClientId > 0 then A.iClientId else O.iClientId end and C.iItemId in (O.iItemId, O.iParentItemId)), '') as sClientName, '' as sTels, 0 as bVIP,
ifnull(E.sDesc, '') as sExtraDesc, ifnull(E.iDeptId, 0) as iDeptId, ifnull(AT.sDesc, '') as sActivityDesc, ifnull(AT.iType, 0) as iActivityType, ifnull(AT.iSort, 0) as iSort,
ifnull(TT.sDesc, '') as sTreatDesc, ifnull(TT.sColor, '') as sTreatColor, ifnull(W.sName, '') as sWorkerName, ifnull(W.sColor, '') as sWorkerColor,
ifnull(W.sName, '') as sAttendantName, ifnull(W.sColor, '') as sAttendantColor, case when ifnull(W.sColor, '') = '' then 0 else 1 end as bAttendantColor,
ifnull(ACT.sRemark, '') as sRemark, ifnull(A.sRemark, '') as sAddsRemark, ifnull(ACT.sGuestName, '') as sGuestName,
ifnull(O.iOTH_HU, 0) as iOTH_HU, ifnull(O.iFlag, 0) as iOrderFlag, datediff(hh, ACT.dtStart, ACT.dtEnd) as iHourDiff
FROM Activities ACT inner join Adds A on A.iItemId = ACT.iItemId and A.iLineId = ACT.iAddsLineId
inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType
left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId
left join ActivitiesTypes AT on AT.iItemId = ACT.iActivityItemId and AT.iActivityId = ACT.iActivityId
left join ActvTreatTypes TT on TT.iItemId = ACT.iActivityItemId and TT.iTreatId = ACT.iTreatId
left join ServiceWorkers W on W.iItemId = ACT.iActivityItemId and W.iWorkerId = ACT.iWorkerId
WHERE (ACT.iItemId = @iItemId or (@bHeadOffice = 1 and ACT.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(ACT.iStatus, 1) > 0
and (('@dtStart' <= ACT.dtStart and ACT.dtStart < '@dtEnd') OR ('@dtStart' < ACT.dtEnd and ACT.dtEnd <= '@dtEnd'))
~
~
~
/* 16 */
SELECT R.iItemId, R.iOrderId, R.iLineType, min(R.dtStart) as dtStart, sum(ifnull(R.iAdults, 0) + ifnull(R.iChilds, 0)) as iQty
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and date(R.dtStart) <= '@dtEnd' and date(R.dtEnd) >= '@dtStart'
GROUP BY R.iItemId, R.iOrderId, R.iLineType
~
/* 17: the orders booked on activities, by the day of the month of their activities */
SELECT A.iItemId, A.iOrderId, min(ACT.dtStart) as dtStart, max(ifnull(O.iAdults, 0) + ifnull(O.iChilds, 0)) as iQty
FROM Activities ACT inner join Adds A on A.iItemId = ACT.iItemId and A.iLineId = ACT.iAddsLineId
inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType
left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId
WHERE (ACT.iItemId = @iItemId or (@bHeadOffice = 1 and ACT.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and O.iLineType = 0 and ifnull(O.iStatus, 1) > 0 and ifnull(ACT.iStatus, 1) > 0
and (@iDeptId <= 0 or E.iDeptId = @iDeptId) and date(ACT.dtStart) >= date('@dtEnd', '-1 month') and date(ACT.dtStart) < '@dtEnd'
GROUP BY A.iItemId, A.iOrderId, date(ACT.dtStart)
~
/* 18: the quotations (iLineType 1) and waiting list (2) starting in the month */
SELECT O.iItemId, O.iOrderId, O.iLineType, O.dtStart, ifnull(O.iAdults, 0) + ifnull(O.iChilds, 0) as iQty
FROM Orders O
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and O.iLineType in (1, 2) and ifnull(O.iStatus, 1) > 0
and date(O.dtStart) >= date('@dtEnd', '-1 month') and date(O.dtStart) < '@dtEnd'
~
~
/* 20 */
SELECT ACT.iItemId, A.iOrderId, A.iLineType, ACT.iAddsLineId, ACT.iIndex, ACT.iActivityItemId, ACT.iActivityId, ACT.iTreatId, ACT.iWorkerId, A.iExtraId,
ACT.iQty, A.iQty as iAddsQty, ACT.dtStart, ACT.dtEnd, O.dtStart as dtOrderStart, O.dtEnd as dtOrderEnd, ifnull(ACT.iRoomStatus, 0) as iRoomStatus,
ifnull(ACT.iStatus, 0) as iACT_Status, ifnull(A.iLineStatus, 0) as iAdds_LineStatus, ifnull(A.iStatus, 0) as iAdds_Status, ifnull(A.iLineStatus, 0) as iLineStatus,
ifnull(A.bCoupon, 0) as bCoupon, ifnull(A.bCouponRecieved, 0) as bCouponRecieved, 0 as bPaid, ifnull(A.cAdds, 0) as cPrice,
ifnull(A.iReservationLineId, 0) as iReservationLineId, ifnull(A.iRoomId, 0) as iRoomId, ifnull(A.iSubItemId, 0) as iSubItemId,
case when A.iClientId > 0 then A.iClientId else O.iClientId end as iClientId, ifnull((select C.sFullName from Clients C where C.iClientId = case when A.iClientId > 0 then A.iClientId else O.iClientId end and C.iItemId in (O.iItemId, O.iParentItemId)), '') as sClientName, '' as sTels, 0 as bVIP,
ifnull(E.sDesc, '') as sExtraDesc, ifnull(E.iDeptId, 0) as iDeptId, ifnull(AT.sDesc, '') as sActivityDesc, ifnull(AT.iType, 0) as iActivityType, ifnull(AT.iSort, 0) as iSort,
ifnull(TT.sDesc, '') as sTreatDesc, ifnull(TT.sColor, '') as sTreatColor, ifnull(W.sName, '') as sWorkerName, ifnull(W.sColor, '') as sWorkerColor,
ifnull(W.sName, '') as sAttendantName, ifnull(W.sColor, '') as sAttendantColor, case when ifnull(W.sColor, '') = '' then 0 else 1 end as bAttendantColor,
ifnull(ACT.sRemark, '') as sRemark, ifnull(A.sRemark, '') as sAddsRemark, ifnull(ACT.sGuestName, '') as sGuestName,
ifnull(O.iOTH_HU, 0) as iOTH_HU, ifnull(O.iFlag, 0) as iOrderFlag, datediff(hh, ACT.dtStart, ACT.dtEnd) as iHourDiff
FROM Activities ACT inner join Adds A on A.iItemId = ACT.iItemId and A.iLineId = ACT.iAddsLineId
inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType
left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId
left join ActivitiesTypes AT on AT.iItemId = ACT.iActivityItemId and AT.iActivityId = ACT.iActivityId
left join ActvTreatTypes TT on TT.iItemId = ACT.iActivityItemId and TT.iTreatId = ACT.iTreatId
left join ServiceWorkers W on W.iItemId = ACT.iActivityItemId and W.iWorkerId = ACT.iWorkerId
WHERE (ACT.iItemId = @iItemId or (@bHeadOffice = 1 and ACT.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(A.iRoomId, 0) > 0 and (ACT.dtRepl >= '@dtRepl' or A.dtRepl >= '@dtRepl' or O.dtRepl >= '@dtRepl')
/*@dtToday_1*/
ORDER BY ACT.dtStart
~
/* 21 */
SELECT ACT.iItemId, A.iOrderId, A.iLineType, ACT.iAddsLineId, ACT.iIndex, ACT.iActivityItemId, ACT.iActivityId, ACT.iTreatId, ACT.iWorkerId, A.iExtraId,
ACT.iQty, A.iQty as iAddsQty, ACT.dtStart, ACT.dtEnd, O.dtStart as dtOrderStart, O.dtEnd as dtOrderEnd, ifnull(ACT.iRoomStatus, 0) as iRoomStatus,
ifnull(ACT.iStatus, 0) as iACT_Status, ifnull(A.iLineStatus, 0) as iAdds_LineStatus, ifnull(A.iStatus, 0) as iAdds_Status, ifnull(A.iLineStatus, 0) as iLineStatus,
ifnull(A.bCoupon, 0) as bCoupon, ifnull(A.bCouponRecieved, 0) as bCouponRecieved, 0 as bPaid, ifnull(A.cAdds, 0) as cPrice,
ifnull(A.iReservationLineId, 0) as iReservationLineId, ifnull(A.iRoomId, 0) as iRoomId, ifnull(A.iSubItemId, 0) as iSubItemId,
case when A.iClientId > 0 then A.iClientId else O.iClientId end as iClientId, ifnull((select C.sFullName from Clients C where C.iClientId = case when A.iClientId > 0 then A.iClientId else O.iClientId end and C.iItemId in (O.iItemId, O.iParentItemId)), '') as sClientName, '' as sTels, 0 as bVIP,
ifnull(E.sDesc, '') as sExtraDesc, ifnull(E.iDeptId, 0) as iDeptId, ifnull(AT.sDesc, '') as sActivityDesc, ifnull(AT.iType, 0) as iActivityType, ifnull(AT.iSort, 0) as iSort,
ifnull(TT.sDesc, '') as sTreatDesc, ifnull(TT.sColor, '') as sTreatColor, ifnull(W.sName, '') as sWorkerName, ifnull(W.sColor, '') as sWorkerColor,
ifnull(W.sName, '') as sAttendantName, ifnull(W.sColor, '') as sAttendantColor, case when ifnull(W.sColor, '') = '' then 0 else 1 end as bAttendantColor,
ifnull(ACT.sRemark, '') as sRemark, ifnull(A.sRemark, '') as sAddsRemark, ifnull(ACT.sGuestName, '') as sGuestName,
ifnull(O.iOTH_HU, 0) as iOTH_HU, ifnull(O.iFlag, 0) as iOrderFlag, datediff(hh, ACT.dtStart, ACT.dtEnd) as iHourDiff
FROM Activities ACT inner join Adds A on A.iItemId = ACT.iItemId and A.iLineId = ACT.iAddsLineId
inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType
left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId
left join ActivitiesTypes AT on AT.iItemId = ACT.iActivityItemId and AT.iActivityId = ACT.iActivityId
left join ActvTreatTypes TT on TT.iItemId = ACT.iActivityItemId and TT.iTreatId = ACT.iTreatId
left join ServiceWorkers W on W.iItemId = ACT.iActivityItemId and W.iWorkerId = ACT.iWorkerId
WHERE (ACT.iItemId = @iItemId or (@bHeadOffice = 1 and ACT.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(A.iRoomId, 0) = 0 and (ACT.dtRepl >= '@dtRepl' or A.dtRepl >= '@dtRepl' or O.dtRepl >= '@dtRepl')
/*@dtToday_2*/
/*bFirstTime and O.iOrderId > 0 bFirstTime*/
ORDER BY ACT.dtStart
~
~
~
~
~
~
/* 27 */
SELECT A.iLineId, A.iOrderId, ACT.iIndex, ACT.iActivityId, ACT.iTreatId, ACT.iWorkerId, ACT.iQty, ACT.dtStart, ACT.dtEnd, ifnull(ACT.sGuestName, '') as sGuestName, ifnull(ACT.sRemark, '') as sRemark
FROM Activities ACT inner join Adds A on A.iItemId = ACT.iItemId and A.iLineId = ACT.iAddsLineId
WHERE ACT.iItemId = @iItemId and ifnull(ACT.iStatus, 1) > 0
and ACT.dtStart >= '@dtStart' and ACT.dtStart <= '@dtEnd' and (A.iOrderId <> @iOrderId or A.iLineId <> @iAddsLineId)
ORDER BY ACT.dtStart
