
/* 0 */
SELECT SI.iItemId, ifnull(IT.iSort, 0) as iItemsSort, ifnull(IT.sName, '') as sItemName, SI.iSubItemId, ifnull(SI.iSort, 0) as iSISort, ifnull(SL.sName, SI.sName) as sSubItemName,
SI.iQty, SI.iQty as iQty2, ifnull(SI.iStandardPersons, 0) as iBeds, ifnull(SI.bDorm, 0) as bDorm, ifnull(SI.bHide, 0) as bHide, ifnull(SI.bAllowOverBooking, 0) as bSIAllowOverBooking,
case when SI.iItemId = @iItemId then 0 else 1 end as bForignItem, 0 as iOverBookingStatus, 0 as bResWithNoLina
FROM SubItems SI left join Items IT on IT.iItemId = SI.iItemId
left join SubItemsLang SL on SL.iItemId = SI.iItemId and SL.iSubItemId = SI.iSubItemId and SL.iLang = @iLang
WHERE (SI.iItemId = @iItemId or (@bHeadOffice = 1 and SI.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iParentItemId))) and SI.iQty > 0
~
/* 1 */
SELECT SI.iItemId, SI.iSubItemId, SI.iQty - (select count(*) from Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
where R.iItemId = SI.iItemId and R.iSubItemId = SI.iSubItemId and O.iLineType = 0 and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and date(R.dtStart) <= '@dtDate' and date(R.dtEnd) >= '@dtDate') as iVacancy
FROM SubItems SI left join Items IT on IT.iItemId = SI.iItemId
WHERE (SI.iItemId = @iItemId or (@bHeadOffice = 1 and SI.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and SI.iQty > 0
ORDER BY ifnull(IT.iSort, 0), SI.iItemId, ifnull(SI.iSort, 0), SI.iSubItemId
~
/* 2 */
SELECT R.iItemId, R.iOrderId, R.iOrderId as iShortOrderId, R.iLineType, R.iLineId, R.iResLineId, R.iSubItemId, ifnull(SI.iSort, 0) as iSISort, R.iRoomId, R.dtStart, R.dtEnd,
datediff(d, R.dtStart, '@dtDate') as iNight, datediff(d, R.dtStart, R.dtEnd) + 1 as iNights, ifnull(R.iAdults, 0) + ifnull(R.iChilds, 0) as iQty, ifnull(R.iAdults, 0) + ifnull(R.iChilds, 0) + ifnull(R.iInfants, 0) as iQty2, ifnull(R.iAdults, 0) as iAdults, ifnull(R.iChilds, 0) as iChilds,
ifnull(R.iClientId, 0) as iRoomClientId, O.iClientId as iOClientId, ifnull(O.iPayClientId, 0) as iPayClientId, '' as sClientFullName, '' as sClientTel, '' as sPayFullName,
ifnull(O.iAgentId, 0) as iAgentId, ifnull(O.iClerkId, 0) as iUserId, ifnull(U.sFullName, '') as sUserName, ifnull(R.bCoupon, 0) as bCoupon, 0 as bCouponRecieved,
case when ifnull(O.bPaid, 0) = 1 or ifnull(R.bPaid, 0) = 1 then 3 else 0 end as bPaid, ifnull(R.iRoomStatus, 0) as iCheckInOut, 0 as iOverBookingStatus,
case when R.iItemId = @iItemId then 0 else 1 end as bForignItem, case when @bHeadOfficeStation = 1 or R.iItemId = @iItemId then 1 else 0 end as bResMngPermission, 0 as bResWithNoLina, R.iResLineId as iSort, 0 as bRoomClean, ifnull(O.iFlag, 0) as iFlag, 0 as iInvoiceStatus, ifnull(O.iOTH_HU, 0) as iOTH_HU, ifnull(R.iPackageId, 0) as iPackageId, ifnull(O.iResMode, 0) as iResMode, 0 as iRoomCleanId, ifnull(O.sPrivateRemark, '') as sPrivateRemark,
ifnull((select T.sRoomName from TblSIRoomsNames T where T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId), '') as sRoomName, ifnull(R.sRemark, '') as sRoomRemark, ifnull(SI.sName, '') as sSubItemName, ifnull(O.sRemark, '') as sRemark, ifnull(R.iRoomStatus, 0) as iRoomStatus
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
inner join SubItems SI on SI.iItemId = R.iItemId and SI.iSubItemId = R.iSubItemId
left join Users U on U.iItemId = O.iItemId and U.iUserId = O.iClerkId
WHERE (SI.iItemId = @iItemId or (@bHeadOffice = 1 and SI.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(O.iStatus, 1) > 0 and O.iLineType in (0, 2, 3)
AND ((R.dtStart <= '@dtDate' and R.dtEnd >= '@dtDate') OR (R.dtEnd < R.dtStart and R.dtStart  = '@dtDate'))
/*For_RptDaily and O.iOrderId > 0 For_RptDaily*/
UNION
SELECT R.iItemId, R.iOrderId, R.iOrderId as iShortOrderId, R.iLineType, R.iLineId, R.iResLineId, R.iSubItemId, ifnull(SI.iSort, 0) as iSISort, R.iRoomId, R.dtStart, R.dtEnd,
datediff(d, R.dtStart, '@dtDate') as iNight, datediff(d, R.dtStart, R.dtEnd) + 1 as iNights, ifnull(R.iAdults, 0) + ifnull(R.iChilds, 0) as iQty, ifnull(R.iAdults, 0) + ifnull(R.iChilds, 0) + ifnull(R.iInfants, 0) as iQty2, ifnull(R.iAdults, 0) as iAdults, ifnull(R.iChilds, 0) as iChilds,
ifnull(R.iClientId, 0) as iRoomClientId, O.iClientId as iOClientId, ifnull(O.iPayClientId, 0) as iPayClientId, '' as sClientFullName, '' as sClientTel, '' as sPayFullName,
ifnull(O.iAgentId, 0) as iAgentId, ifnull(O.iClerkId, 0) as iUserId, ifnull(U.sFullName, '') as sUserName, ifnull(R.bCoupon, 0) as bCoupon, 0 as bCouponRecieved,
case when ifnull(O.bPaid, 0) = 1 or ifnull(R.bPaid, 0) = 1 then 3 else 0 end as bPaid, ifnull(R.iRoomStatus, 0) as iCheckInOut, 0 as iOverBookingStatus,
case when R.iItemId = @iItemId then 0 else 1 end as bForignItem, case when @bHeadOfficeStation = 1 or R.iItemId = @iItemId then 1 else 0 end as bResMngPermission, 0 as bResWithNoLina, R.iResLineId as iSort, 0 as bRoomClean, ifnull(O.iFlag, 0) as iFlag, 0 as iInvoiceStatus, ifnull(O.iOTH_HU, 0) as iOTH_HU, ifnull(R.iPackageId, 0) as iPackageId, ifnull(O.iResMode, 0) as iResMode, 0 as iRoomCleanId, ifnull(O.sPrivateRemark, '') as sPrivateRemark,
ifnull((select T.sRoomName from TblSIRoomsNames T where T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId), '') as sRoomName, ifnull(R.sRemark, '') as sRoomRemark, ifnull(SI.sName, '') as sSubItemName, ifnull(O.sRemark, '') as sRemark, ifnull(R.iRoomStatus, 0) as iRoomStatus
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
inner join SubItems SI on SI.iItemId = R.iItemId and SI.iSubItemId = R.iSubItemId
left join Users U on U.iItemId = O.iItemId and U.iUserId = O.iClerkId
WHERE (SI.iItemId = @iItemId or (@bHeadOffice = 1 and SI.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(O.iStatus, 1) > 0 and O.iLineType in (0, 2, 3) and date(R.dtStart) <= '@dtDate' and date(R.dtEnd) >= '@dtDate' and R.dtStart > '@dtDate'
/*For_RptDaily and O.iOrderId > 0 For_RptDaily*/
~
~
SELECT R.iItemId, R.iOrderId, R.iSubItemId, R.iResLineId, ifnull(R.bCoupon, 0) as bCoupon, 0 as bCouponRecieved FROM Reservations R WHERE R.iItemId = @iItemId and ifnull(R.bCoupon, 0) = 1 and date(R.dtStart) <= '@dtDate' and date(R.dtEnd) >= '@dtDate'
~
SELECT sRemark FROM tblRemarks WHERE iItemId = @iItemId and iRefType = 5 and iRefId = @idtDate
~
/* 6 */
SELECT R.iItemId, R.iOrderId, R.iOrderId as iShortOrderId, R.iLineType, R.iLineId, R.iResLineId, R.iSubItemId, ifnull(SI.iSort, 0) as iSISort, R.iRoomId, R.dtStart, R.dtEnd,
datediff(d, R.dtStart, '@dtDate') as iNight, datediff(d, R.dtStart, R.dtEnd) + 1 as iNights, ifnull(R.iAdults, 0) + ifnull(R.iChilds, 0) as iQty, ifnull(R.iAdults, 0) + ifnull(R.iChilds, 0) + ifnull(R.iInfants, 0) as iQty2,
ifnull(R.iClientId, 0) as iRoomClientId, O.iClientId as iOClientId, ifnull(O.iPayClientId, 0) as iPayClientId, '' as sClientFullName, '' as sClientTel, '' as sPayFullName,
ifnull(O.iAgentId, 0) as iAgentId, ifnull(O.iClerkId, 0) as iUserId, ifnull(U.sFullName, '') as sUserName, ifnull(R.bCoupon, 0) as bCoupon, 0 as bCouponRecieved,
case when ifnull(O.bPaid, 0) = 1 or ifnull(R.bPaid, 0) = 1 then 3 else 0 end as bPaid, ifnull(R.iRoomStatus, 0) as iCheckInOut, 0 as iOverBookingStatus,
case when R.iItemId = @iItemId then 0 else 1 end as bForignItem, case when @bHeadOfficeStation = 1 or R.iItemId = @iItemId then 1 else 0 end as bResMngPermission, 0 as bResWithNoLina, R.iResLineId as iSort
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
inner join SubItems SI on SI.iItemId = R.iItemId and SI.iSubItemId = R.iSubItemId
left join Users U on U.iItemId = O.iItemId and U.iUserId = O.iClerkId
inner join Adds A on A.iItemId = R.iItemId and A.iReservationLineId = R.iLineId
inner join Activities ACT on ACT.iItemId = A.iItemId and ACT.iAddsLineId = A.iLineId
WHERE (SI.iItemId = @iItemId or (@bHeadOffice = 1 and SI.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(O.iStatus, 1) > 0 and ifnull(ACT.iStatus, 1) > 0 and substr(ACT.dtStart, 1, 16) <= '@dtACTDate' and substr(ACT.dtEnd, 1, 16) > '@dtACTDate'
