
/* 0 */
SELECT R.iItemId, R.iOrderId, R.iLineType, R.iLineId as iReservationsLineId, R.iResLineId, R.iSubItemId, R.iRoomId as i_RoomId, R.dtStart as dt_Start, R.dtEnd as dt_End,
R.iAdults, R.iChilds, R.iInfants, case when ifnull(R.iBoardBase, 0) = 0 then O.iBoardBase else R.iBoardBase end as iBoardBase, '' as asDailyBoardBase,
ifnull(R.iRoomStatus, 0) as iRoomStatus, ifnull(O.iFlag, 0) as iFlag, ifnull(O.iOTH_HU, 0) as iOTH_HU, ifnull(O.iResMode, 0) as iResMode, ifnull(O.iAgentId, 0) as iAgentId, ifnull(R.iPackageId, 0) as iPackageId,
case when ifnull(O.bPaid, 0) = 1 or ifnull(R.bPaid, 0) = 1 then 1 else 0 end as bPaid, case when ifnull(R.bBlock, 0) = 1 then 1 else 0 end as bRoomBlock, case when ifnull(R.bOnLine, 0) = 1 then 1 else 0 end as bInternetRes,
ifnull(R.bCoupon, 0) as bCoupon, 0 as bCouponRecieved, datediff(d, R.dtStart, R.dtEnd) + 1 as iNights, datediff(d, R.dtStart, '@dtStart') as iNight,
ifnull(C.sFullName, '') as sClientName, ifnull(O.sRemark, '') as sRemark, ifnull(R.sRemark, '') as sLineRemark, ifnull(R.sOperationRemark, '') as sOperationRemark, '' as sMainenanceDesc,
case when ifnull(R.sCheckInTime, '') = '' then ifnull(O.sCheckInTime, '') else R.sCheckInTime end as sCheckInTime,
case when ifnull(R.sCheckOutTime, '') = '' then ifnull(O.sCheckOutTime, '') else R.sCheckOutTime end as sCheckOutTime
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join Clients C on C.iItemId = ifnull(nullif(O.iParentItemId, 0), O.iItemId) and C.iClientId = case when ifnull(R.iClientId, 0) > 0 then R.iClientId else O.iClientId end
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0
and (@iSubItemId = 0 or R.iSubItemId = @iSubItemId) and (@iItemBranchId = 0 or S.iItemBranchId = @iItemBranchId)
and date(R.dtStart) <= '@dtEnd' and date(case when R.dtEnd < R.dtStart then R.dtStart else R.dtEnd end) >= '@dtStart'
/*RoomId_bt_0 and R.iRoomId > 0 RoomId_bt_0*/
/*RoomId_eq_0 and ifnull(R.iRoomId, 0) = 0 RoomId_eq_0*/
/*Weekly Weekly*/
/*Daily Daily*/
ORDER BY R.iSubItemId, R.iRoomId, R.dtStart
~
/* 1 */
SELECT O.iItemId, O.iOrderId, O.iLineType, O.dtStart, O.iClientId, ifnull(O.iBoardBase, 0) as iBoardBase, ifnull(O.iFlag, 0) as iFlag, ifnull(O.iRoomStatus, 0) as iRoomStatus,
ifnull(O.bPaid, 0) as bPaid, 0 as bCoupon, 0 as bCouponRecieved, ifnull(CO.sFullName, '') as sClientName, ifnull(O.sRemark, '') as sRemark
FROM Orders O
left join Clients CO on CO.iItemId = ifnull(nullif(O.iParentItemId, 0), O.iItemId) and CO.iClientId = O.iClientId
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0
and not exists (select 1 from Reservations R where R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and R.iLineType = O.iLineType)
and date(O.dtStart) between '@dtStart' and '@dtEnd'
ORDER BY O.dtStart
~
~
/* 3 */
SELECT T.iItemId, T.iSubItemId, T.iRoomId, T.sRoomName, T.iSort, ifnull(T.iBlockSort, 0) as iRoomsGroup, ifnull(T.iCategories, 0) as iCategories, '' as sCategories,
case when ifnull(T.bOOO, 0) = 1 then 1 else 0 end as bOOO, case when ifnull(T.bClean, 0) = 1 or ifnull(T.dtCleanDate, '2000-01-01') >= '@dtToday' then 1 else 0 end as bClean,
ifnull((select max(M.sDesc) from RoomMaintenance M where M.iItemId = T.iItemId and M.iRoomId = T.iRoomId and ifnull(M.bDeleted, 0) = 0 and M.dtStart <= '@dtNow' and M.dtEnd >= '@dtNow'), '') as sMaintenance,
ifnull(T.iSonRoomId, 0) as iSonRoomId,
case when exists (select 1 from Reservations R where R.iItemId = T.iItemId and R.iSubItemId = T.iSubItemId and R.iRoomId = T.iRoomId and ifnull(R.iRoomStatus, 0) = 5
 and date(R.dtStart) <= '@dtToday' and date(R.dtEnd) >= '@dtToday') then 1 else 0 end as bClientInRoom
FROM TblSIRoomsNames T
WHERE T.iSubItemId = @iSubItemId
ORDER BY T.iSort, T.iRoomId
~
/* 4 */
SELECT R.iItemId, R.iOrderId, R.iLineId as iReservationsLineId, R.iResLineId, R.iSubItemId, R.dtStart as dt_Start, R.dtEnd as dt_End, R.iAdults, R.iChilds, R.iInfants, ifnull(C.sFullName, '') as sClientName
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join Clients C on C.iItemId = ifnull(nullif(O.iParentItemId, 0), O.iItemId) and C.iClientId = case when ifnull(R.iClientId, 0) > 0 then R.iClientId else O.iClientId end
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and ifnull(R.iRoomId, 0) = 0 and R.dtEnd >= getdate()
ORDER BY R.dtStart
