
/* 0 */
SELECT R.iItemId, R.iOrderId, R.iLineType, R.iLineId as iReservationsLineId, R.iSubItemId, R.iRoomId, ifnull(T.sRoomName, '') as sRoomName, ifnull(S.sName, '') as sSubItemName,
ifnull(C.sFullName, '') as sFullName, ifnull(C.sTel1, '') as sTel1, R.dtStart, R.dtEnd, R.iAdults, R.iChilds, R.iInfants, R.iRoomStatus, R.cPrice, O.iCurrency,
ifnull(R.sRemark, '') as sRemark, ifnull(O.sRemark, '') as sOrderRemark,
case when ifnull(R.sCheckInTime, '') = '' then ifnull(O.sCheckInTime, '') else R.sCheckInTime end as sCheckInTime,
case when ifnull(R.sCheckOutTime, '') = '' then ifnull(O.sCheckOutTime, '') else R.sCheckOutTime end as sCheckOutTime
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join TblSIRoomsNames T on T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId
left join Clients C on C.iItemId = ifnull(nullif(O.iParentItemId, 0), O.iItemId) and C.iClientId = case when R.iClientId > 0 then R.iClientId else O.iClientId end
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and (@iItemBranchId = 0 or S.iItemBranchId = @iItemBranchId) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and R.dtEnd >= R.dtStart and date(R.dtEnd, '+1 day') = '@dtDate'
ORDER BY T.iSort, R.iRoomId
~
/* 1 */
SELECT R.iItemId, R.iOrderId, R.iLineType, R.iLineId as iReservationsLineId, R.iSubItemId, R.iRoomId, ifnull(T.sRoomName, '') as sRoomName, ifnull(S.sName, '') as sSubItemName,
ifnull(C.sFullName, '') as sFullName, ifnull(C.sTel1, '') as sTel1, R.dtStart, R.dtEnd, R.iAdults, R.iChilds, R.iInfants, R.iRoomStatus, R.cPrice, O.iCurrency,
ifnull(R.sRemark, '') as sRemark, ifnull(O.sRemark, '') as sOrderRemark,
case when ifnull(R.sCheckInTime, '') = '' then ifnull(O.sCheckInTime, '') else R.sCheckInTime end as sCheckInTime,
case when ifnull(R.sCheckOutTime, '') = '' then ifnull(O.sCheckOutTime, '') else R.sCheckOutTime end as sCheckOutTime
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join TblSIRoomsNames T on T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId
left join Clients C on C.iItemId = ifnull(nullif(O.iParentItemId, 0), O.iItemId) and C.iClientId = case when R.iClientId > 0 then R.iClientId else O.iClientId end
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and (@iItemBranchId = 0 or S.iItemBranchId = @iItemBranchId) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and date(R.dtStart) < '@dtDate' and date(R.dtEnd) >= '@dtDate'
ORDER BY T.iSort, R.iRoomId
~
/* 2 */
SELECT R.iItemId, R.iOrderId, R.iLineType, R.iLineId as iReservationsLineId, R.iSubItemId, R.iRoomId, ifnull(T.sRoomName, '') as sRoomName, ifnull(S.sName, '') as sSubItemName,
ifnull(C.sFullName, '') as sFullName, ifnull(C.sTel1, '') as sTel1, R.dtStart, R.dtEnd, R.iAdults, R.iChilds, R.iInfants, R.iRoomStatus, R.cPrice, O.iCurrency,
ifnull(R.sRemark, '') as sRemark, ifnull(O.sRemark, '') as sOrderRemark,
case when ifnull(R.sCheckInTime, '') = '' then ifnull(O.sCheckInTime, '') else R.sCheckInTime end as sCheckInTime,
case when ifnull(R.sCheckOutTime, '') = '' then ifnull(O.sCheckOutTime, '') else R.sCheckOutTime end as sCheckOutTime
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join TblSIRoomsNames T on T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId
left join Clients C on C.iItemId = ifnull(nullif(O.iParentItemId, 0), O.iItemId) and C.iClientId = case when R.iClientId > 0 then R.iClientId else O.iClientId end
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and (@iItemBranchId = 0 or S.iItemBranchId = @iItemBranchId) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and date(R.dtStart) = '@dtDate' and R.dtEnd >= R.dtStart
ORDER BY T.iSort, R.iRoomId
~
/* 3 */
SELECT R.iItemId, R.iOrderId, R.iLineType, R.iLineId as iReservationsLineId, R.iSubItemId, R.iRoomId, ifnull(T.sRoomName, '') as sRoomName, ifnull(S.sName, '') as sSubItemName,
ifnull(C.sFullName, '') as sFullName, ifnull(C.sTel1, '') as sTel1, R.dtStart, R.dtEnd, R.iAdults, R.iChilds, R.iInfants, R.iRoomStatus, R.cPrice, O.iCurrency,
ifnull(R.sRemark, '') as sRemark, ifnull(O.sRemark, '') as sOrderRemark,
case when ifnull(R.sCheckInTime, '') = '' then ifnull(O.sCheckInTime, '') else R.sCheckInTime end as sCheckInTime,
case when ifnull(R.sCheckOutTime, '') = '' then ifnull(O.sCheckOutTime, '') else R.sCheckOutTime end as sCheckOutTime
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join TblSIRoomsNames T on T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId
left join Clients C on C.iItemId = ifnull(nullif(O.iParentItemId, 0), O.iItemId) and C.iClientId = case when R.iClientId > 0 then R.iClientId else O.iClientId end
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and (@iItemBranchId = 0 or S.iItemBranchId = @iItemBranchId) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and date(R.dtStart) = '@dtDate' and R.dtEnd < R.dtStart
ORDER BY T.iSort, R.iRoomId
~
/* 4 */
SELECT R.iItemId, R.iOrderId, R.iLineType, R.iLineId as iReservationsLineId, R.iSubItemId, R.iRoomId, ifnull(T.sRoomName, '') as sRoomName, ifnull(S.sName, '') as sSubItemName,
ifnull(C.sFullName, '') as sFullName, ifnull(C.sTel1, '') as sTel1, R.dtStart, R.dtEnd, R.iAdults, R.iChilds, R.iInfants, R.iRoomStatus, R.cPrice, O.iCurrency,
ifnull(R.sRemark, '') as sRemark, ifnull(O.sRemark, '') as sOrderRemark,
case when ifnull(R.sCheckInTime, '') = '' then ifnull(O.sCheckInTime, '') else R.sCheckInTime end as sCheckInTime,
case when ifnull(R.sCheckOutTime, '') = '' then ifnull(O.sCheckOutTime, '') else R.sCheckOutTime end as sCheckOutTime
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join TblSIRoomsNames T on T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId
left join Clients C on C.iItemId = ifnull(nullif(O.iParentItemId, 0), O.iItemId) and C.iClientId = case when R.iClientId > 0 then R.iClientId else O.iClientId end
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and (@iItemBranchId = 0 or S.iItemBranchId = @iItemBranchId) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and date(R.dtStart) <= '@dtEnd' and date(R.dtEnd) >= '@dtStart'
ORDER BY R.iItemId, R.iOrderId, R.iLineId
~
/* 5 */
SELECT A.iItemId, A.iOrderId, ifnull(A.iReservationLineId, 0) as iReservationsLineId, sum(A.cAdds) as cPrice
FROM Adds A inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType
WHERE (A.iItemId = @iItemId or (@bHeadOffice = 1 and A.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and ifnull(A.iLineStatus, 1) = 1
and date(O.dtStart) <= '@dtEnd' and date(O.dtEnd) >= '@dtStart'
GROUP BY A.iItemId, A.iOrderId, ifnull(A.iReservationLineId, 0)
~
/* 6 */
SELECT R.iItemId, R.iOrderId, R.iLineType, R.iLineId as iReservationsLineId, R.iSubItemId, R.iRoomId, ifnull(T.sRoomName, '') as sRoomName, ifnull(S.sName, '') as sSubItemName,
ifnull(C.sFullName, '') as sFullName, ifnull(C.sTel1, '') as sTel1, R.dtStart, R.dtEnd, R.iAdults, R.iChilds, R.iInfants, R.iRoomStatus, R.cPrice, O.iCurrency,
ifnull(R.sRemark, '') as sRemark, ifnull(O.sRemark, '') as sOrderRemark,
case when ifnull(R.sCheckInTime, '') = '' then ifnull(O.sCheckInTime, '') else R.sCheckInTime end as sCheckInTime,
case when ifnull(R.sCheckOutTime, '') = '' then ifnull(O.sCheckOutTime, '') else R.sCheckOutTime end as sCheckOutTime
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join TblSIRoomsNames T on T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId
left join Clients C on C.iItemId = ifnull(nullif(O.iParentItemId, 0), O.iItemId) and C.iClientId = case when R.iClientId > 0 then R.iClientId else O.iClientId end
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and (@iItemBranchId = 0 or S.iItemBranchId = @iItemBranchId) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and R.dtEnd >= R.dtStart and date(R.dtEnd, '+1 day') = '@dtDate'
ORDER BY R.iOrderId, T.iSort, R.iRoomId
~
/* 7 */
SELECT R.iItemId, R.iOrderId, R.iLineType, R.iLineId as iReservationsLineId, R.iSubItemId, R.iRoomId, ifnull(T.sRoomName, '') as sRoomName, ifnull(S.sName, '') as sSubItemName,
ifnull(C.sFullName, '') as sFullName, ifnull(C.sTel1, '') as sTel1, R.dtStart, R.dtEnd, R.iAdults, R.iChilds, R.iInfants, R.iRoomStatus, R.cPrice, O.iCurrency,
ifnull(R.sRemark, '') as sRemark, ifnull(O.sRemark, '') as sOrderRemark,
case when ifnull(R.sCheckInTime, '') = '' then ifnull(O.sCheckInTime, '') else R.sCheckInTime end as sCheckInTime,
case when ifnull(R.sCheckOutTime, '') = '' then ifnull(O.sCheckOutTime, '') else R.sCheckOutTime end as sCheckOutTime
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join TblSIRoomsNames T on T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId
left join Clients C on C.iItemId = ifnull(nullif(O.iParentItemId, 0), O.iItemId) and C.iClientId = case when R.iClientId > 0 then R.iClientId else O.iClientId end
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and (@iItemBranchId = 0 or S.iItemBranchId = @iItemBranchId) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and date(R.dtStart) < '@dtDate' and date(R.dtEnd) >= '@dtDate'
ORDER BY R.iOrderId, T.iSort, R.iRoomId
~
/* 8 */
SELECT R.iItemId, R.iOrderId, R.iLineType, R.iLineId as iReservationsLineId, R.iSubItemId, R.iRoomId, ifnull(T.sRoomName, '') as sRoomName, ifnull(S.sName, '') as sSubItemName,
ifnull(C.sFullName, '') as sFullName, ifnull(C.sTel1, '') as sTel1, R.dtStart, R.dtEnd, R.iAdults, R.iChilds, R.iInfants, R.iRoomStatus, R.cPrice, O.iCurrency,
ifnull(R.sRemark, '') as sRemark, ifnull(O.sRemark, '') as sOrderRemark,
case when ifnull(R.sCheckInTime, '') = '' then ifnull(O.sCheckInTime, '') else R.sCheckInTime end as sCheckInTime,
case when ifnull(R.sCheckOutTime, '') = '' then ifnull(O.sCheckOutTime, '') else R.sCheckOutTime end as sCheckOutTime
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join TblSIRoomsNames T on T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId
left join Clients C on C.iItemId = ifnull(nullif(O.iParentItemId, 0), O.iItemId) and C.iClientId = case when R.iClientId > 0 then R.iClientId else O.iClientId end
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and (@iItemBranchId = 0 or S.iItemBranchId = @iItemBranchId) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and date(R.dtStart) = '@dtDate' and R.dtEnd >= R.dtStart
ORDER BY R.iOrderId, T.iSort, R.iRoomId
~
/* 9 */
SELECT R.iItemId, R.iOrderId, R.iLineType, R.iLineId as iReservationsLineId, R.iSubItemId, R.iRoomId, ifnull(T.sRoomName, '') as sRoomName, ifnull(S.sName, '') as sSubItemName,
ifnull(C.sFullName, '') as sFullName, ifnull(C.sTel1, '') as sTel1, R.dtStart, R.dtEnd, R.iAdults, R.iChilds, R.iInfants, R.iRoomStatus, R.cPrice, O.iCurrency,
ifnull(R.sRemark, '') as sRemark, ifnull(O.sRemark, '') as sOrderRemark,
case when ifnull(R.sCheckInTime, '') = '' then ifnull(O.sCheckInTime, '') else R.sCheckInTime end as sCheckInTime,
case when ifnull(R.sCheckOutTime, '') = '' then ifnull(O.sCheckOutTime, '') else R.sCheckOutTime end as sCheckOutTime
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join TblSIRoomsNames T on T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId
left join Clients C on C.iItemId = ifnull(nullif(O.iParentItemId, 0), O.iItemId) and C.iClientId = case when R.iClientId > 0 then R.iClientId else O.iClientId end
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and (@iItemBranchId = 0 or S.iItemBranchId = @iItemBranchId) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and date(R.dtStart) = '@dtDate' and R.dtEnd < R.dtStart
ORDER BY R.iOrderId, T.iSort, R.iRoomId
~
/* 10 */
SELECT A.iItemId, A.iOrderId, ifnull(A.iReservationLineId, 0) as iReservationsLineId, sum(A.cAdds) as cPrice
FROM Adds A
WHERE (A.iItemId = @iItemId or (@bHeadOffice = 1 and A.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and A.iOrderId = @iOrderId and A.iLineType = 0 and ifnull(A.iLineStatus, 1) = 1
GROUP BY A.iItemId, A.iOrderId, ifnull(A.iReservationLineId, 0)
