
~
~
~
~
/* 4 */
SELECT S.iItemId, S.iSubItemId, S.sName, S.iQty
FROM SubItems S
WHERE (S.iItemId = @iItemId or (@bHeadOffice = 1 and S.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(S.bHide, 0) = 0
and S.iQty > (select count(*) from TblSIRoomsNames T where T.iItemId = S.iItemId and T.iSubItemId = S.iSubItemId)
~
~
~
~
~
~
~
~
/* 12 */
SELECT R.iItemId, R.iOrderId, R.iLineId, R.iSubItemId, R.dtStart, R.dtEnd, ifnull(R.iAdults, 0) + ifnull(R.iChilds, 0) as iBeds
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0
and date(R.dtStart) <= '@dtEnd' and date(R.dtEnd) >= '@dtStart'
ORDER BY R.dtStart
~
/* 13 */
SELECT R.iItemId, R.iOrderId, R.iLineId, R.dtStart, R.dtEnd, O.dtCreated, sum(ifnull(R.iAdults, 0) + ifnull(R.iChilds, 0)) as iBeds
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(O.iStatus, 1) > 0
and date(R.dtStart) <= '@dtEnd' and date(R.dtEnd) >= '@dtStart'
GROUP BY R.iItemId, R.iOrderId, R.iLineId, R.dtStart, R.dtEnd, O.dtCreated
~
~
~
/* 16 */
SELECT R.iItemId, R.iOrderId, R.iLineId, R.dtStart, R.dtEnd, R.cPrice, R.cUnitPrice, O.iSalesSegment, O.iCurrency, O.iTariffType,
R.iSubItemId, ifnull(S.sName, '') as sSubItemName, R.iRoomId, ifnull(T.sRoomName, '') as sRoomName, ifnull(T.iSort, 0) as iRoomSort, ifnull(C.sFullName, '') as sFullName
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join tblSIRoomsNames T on T.iItemId = R.iItemId and T.iRoomId = R.iRoomId
left join Clients C on C.iItemId = ifnull(nullif(O.iParentItemId, 0), O.iItemId) and C.iClientId = O.iClientId
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(O.iStatus, 1) > 0
and date(R.dtStart) <= '@dtEnd' and date(R.dtEnd) >= '@dtStart'
ORDER BY R.iItemId, R.iOrderId, R.dtStart
~
~
/* 18 */
SELECT R.iItemId, R.iOrderId, R.iLineId, R.dtStart, R.dtEnd,
case when ifnull(R.sCheckInTime, '') = '' then ifnull(O.sCheckInTime, '') else R.sCheckInTime end as sCheckInTime,
case when ifnull(R.sCheckOutTime, '') = '' then ifnull(O.sCheckOutTime, '') else R.sCheckOutTime end as sCheckOutTime
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
WHERE O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and date(R.dtStart) = '@dtDate' and date(R.dtEnd) = '@dtDate'
~
~
/* 20 */
SELECT IH.iItemId, IH.iInvoiceInternalKey, case when count(IT.iLineId) > 0 then 1 else 0 end as iCount
FROM InvoiceHeader IH left join InvoiceTender IT on IT.iItemId = IH.iItemId and IT.iInvoiceInternalKey = IH.iInvoiceInternalKey
WHERE IH.dtRepl >= '@dtDate'
GROUP BY IH.iItemId, IH.iInvoiceInternalKey
~
~
~
/* 23 */
SELECT U.iUserId, U.sFullName
FROM Users U
WHERE U.iItemId = @iItemId and (ifnull(U.bActive, 1) = 1 or exists (select 1 from Orders O where O.iItemId = U.iItemId and O.iClerkId = U.iUserId and date(O.dtCreated) between '@dtStart' and '@dtEnd'))
ORDER BY U.sFullName
~
/* 24 */
SELECT A.iItemId, A.iOrderId, A.iLineId, A.iExtraId, ifnull(E.iExtraType, 0) as iExtraType, ifnull(D.sDesc, '') as sDeptDesc, A.sAdds, A.cAdds, A.iQty, ifnull(E.cCost, 0) * ifnull(A.iQty, 0) as cCost
FROM Adds A inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType
left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId
left join ExtrasDepartments D on D.iItemId = E.iItemId and D.iDeptId = E.iDeptId
WHERE (A.iItemId = @iItemId or (@bHeadOffice = 1 and A.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(O.iStatus, 1) > 0 and ifnull(A.iLineStatus, 1) = 1
and date(case when A.dtValue is null or A.dtValue < '2001-01-01' then O.dtStart else A.dtValue end) between '@dtStart' and '@dtEnd'
ORDER BY ifnull(E.iExtraType, 0), D.sDesc, A.sAdds
~
/* 25 */
SELECT R.iItemId, R.iOrderId, R.iLineId, R.iSubItemId, R.iRoomId, ifnull(T.sRoomName, '') as sRoomName, S.sName as sSubItemName,
C.sFullName, C.sTel1, C.sTel2, R.dtStart, R.dtEnd, R.iAdults, R.iChilds, R.iInfants, R.iRoomStatus, R.sRemark, O.sRemark as sOrderRemark,
R.sCheckInTime, R.sCheckOutTime
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join TblSIRoomsNames T on T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId
left join Clients C on C.iClientId = case when R.iClientId > 0 then R.iClientId else O.iClientId end and C.iItemId in (select I.iParentItemId from Items I where I.iItemId = R.iItemId union select R.iItemId)
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and date(R.dtEnd, '+1 day') between '@dtStart' and '@dtEnd'
ORDER BY T.iSort, R.iRoomId, R.dtStart
~
/* 26 */
SELECT R.iItemId, R.iOrderId, R.iLineId, R.iSubItemId, R.iRoomId, ifnull(T.sRoomName, '') as sRoomName, S.sName as sSubItemName,
C.sFullName, C.sID, C.sAddress, C.sTel1, R.dtStart, R.dtEnd, R.iAdults, R.iChilds, R.iInfants,
case when date(R.dtStart) = '@dtStart' then 1 else 0 end as bArrival,
case when date(R.dtEnd) = '@dtEnd' then 1 else 0 end as bDeparture
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join TblSIRoomsNames T on T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId
left join Clients C on C.iClientId = case when R.iClientId > 0 then R.iClientId else O.iClientId end and C.iItemId in (select I.iParentItemId from Items I where I.iItemId = R.iItemId union select R.iItemId)
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0
and date(R.dtStart) <= '@dtEnd' and date(R.dtEnd) >= '@dtStart'
/*OneNightOnly and date(R.dtStart) <= '@dtStart' OneNightOnly*/
/*PoliceRpt and ifnull(C.sID, '') <> '' PoliceRpt*/
ORDER BY T.iSort, R.iRoomId
~
~
~
~
/* 30 */
SELECT T.iItemId, T.iSubItemId, T.iRoomId, ifnull(T.cPropertyOwnerPercent, 0) as cPropertyOwnerPercent, ifnull(T.cManagementFee, 0) as cManagementFee,
ifnull(J3_POwner.iLeftId, 0) as iPropertyOwnerId, ifnull(T.iBlockSort, 0) as iRoomGroup, T.sRoomName, S.sName as sSubItemName, T.iSort
FROM TblSIRoomsNames T left join SubItems S on S.iItemId = T.iItemId and S.iSubItemId = T.iSubItemId
left join tblJoins J3_POwner on J3_POwner.iItemId = T.iItemId and J3_POwner.iJoinType = 3 and J3_POwner.iRightId = T.iRoomId and ifnull(J3_POwner.bActive, 1) = 1
WHERE T.iItemId = @iItemId
ORDER BY T.iSort
~
/* 31 */
SELECT datediff(d, O.dtCreated, O.dtStart) as iDayDiff, count(*) as iCountRes
FROM Orders O
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and date(O.dtStart) between '@dtStart' and '@dtEnd'
GROUP BY datediff(d, O.dtCreated, O.dtStart)
ORDER BY 1
~
~
/* 33 */
SELECT H.iItemId, H.dtStart, H.dtEnd, H.sDesc, ifnull(H.iType, 0) as iPriceLevel, 1 as bHoliday
FROM Holidays H
WHERE H.iItemId in (@iItemId, @iParentItemId) and date(H.dtEnd) >= '@dtStart' and date(H.dtStart) <= '@dtEnd'
UNION ALL
SELECT P.iItemId, P.dtStart, P.dtEnd, '' as sDesc, P.iPriceLevel, 0 as bHoliday
FROM PriceLevels_BetweenDates P
WHERE P.iItemId in (@iItemId, @iParentItemId) and ifnull(P.bActive, 1) = 1 and date(P.dtEnd) >= '@dtStart' and date(P.dtStart) <= '@dtEnd'
~
/* 34 */
SELECT R.iItemId, R.iOrderId, R.iLineId, R.iSubItemId, R.iRoomId, ifnull(T.sRoomName, '') as sRoomName, S.sName as sSubItemName,
C.sFullName, C.sTel1, C.sTel2, R.dtStart, R.dtEnd, R.iAdults, R.iChilds, R.iInfants, R.iRoomStatus, R.sRemark, O.sRemark as sOrderRemark,
R.sCheckInTime, R.sCheckOutTime
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join TblSIRoomsNames T on T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId
left join Clients C on C.iClientId = case when R.iClientId > 0 then R.iClientId else O.iClientId end and C.iItemId in (select I.iParentItemId from Items I where I.iItemId = R.iItemId union select R.iItemId)
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and date(R.dtStart) between '@dtStart' and '@dtEnd'
ORDER BY T.iSort, R.iRoomId, R.dtStart
~
~
~
~
/* 38 */
SELECT L.iTransId, L.dtUpdate, L.iItemId, L.iEntityType, L.iLineType, L.iOldKey, L.iNewKey
FROM OffLineToOnLineLog L
WHERE date(L.dtUpdate) between '@dtStart' and '@dtEnd'
ORDER BY L.iTransId, L.dtUpdate
~
~
/* 40 */
SELECT R.iItemId, R.iOrderId, R.iLineType
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0
and date(R.dtStart) <= '@dtEnd' and date(R.dtEnd) >= '@dtStart'
/*Filter_ItemBranch and S.iItemBranchId = @iItemBranchId Filter_ItemBranch*/
ORDER BY R.iRoomId, R.dtStart
~
~
/* 42 */
SELECT O.iItemId, O.iOrderId, O.iLineType
FROM Orders O left join Reservations R on R.iItemId = O.iItemId and R.iOrderId = O.iOrderId and R.iLineType = O.iLineType
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
WHERE (O.iItemId = @iItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0
/*ByDtStart and date(O.dtStart) between '@dtStart' and '@dtEnd' ByDtStart*/
/*ByDtCreated and date(O.dtCreated) between '@dtStart' and '@dtEnd' ByDtCreated*/
/*Filter_ItemBranch and S.iItemBranchId = @iItemBranchId Filter_ItemBranch*/
GROUP BY O.iItemId, O.iOrderId, O.iLineType
~
/* 43 */
SELECT ML.iItemId, ML.iLineId, ML.iHeaderLineId, ML.dtStatus, ML.iStatus, ML.iNextStatus, ML.sSummary, ML.iClerkId
FROM MarketingLines ML
WHERE ML.iItemId = {0} and date(ML.dtStatus) between '{1}' and '{2}' and ({3} = 0 or ML.iNextStatus = {3}) and ('{4}' <> 'True' or ML.iStatus = 255)
ORDER BY ML.dtStatus
~
/* 44 */
SELECT ML.iNextStatus, count(*) as iSum
FROM MarketingLines ML
WHERE ML.iItemId = {0} and date(ML.dtStatus) between '{1}' and '{2}'
GROUP BY ML.iNextStatus
~
/* 45 */
SELECT T.iItemId, T.iExtraId, T.iDeptId, T.iSubDeptId, sum(T.iQty) as iQty, sum(T.iQty_Childs) as iQty_Childs, sum(T.cExtras) as cPrice, sum(T.cCost * T.iQty) as cCost
FROM TMP_RPT T
WHERE T.iStatus > 0
GROUP BY T.iItemId, T.iExtraId, T.iDeptId, T.iSubDeptId
~
/* 46 */
SELECT IH.iItemId, IH.iInvoiceId, IH.iInvoiceInternalKey, IH.dtValue, IH.iClientId as iVendorId, IL.iItemInternalKey as iExtraId, IL.iQty, IL.cUnitPrice, IL.cLineAmount,
'' as sExtraDesc, 0 as iDeptId, 0 as iSubDeptId, '' as sDept, '' as sVendorName
FROM InvoiceHeader IH inner join InvoiceLines IL on IL.iItemId = IH.iItemId and IL.iInvoiceInternalKey = IH.iInvoiceInternalKey
WHERE (IH.iItemId = @iItemId or (@bHeadOffice = 1 and IH.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and IH.iInvoiceType = @iInvoiceType and ifnull(IH.bStatus, 1) = 1
and date(IH.dtValue) between '@dtStart' and '@dtEnd'
ORDER BY IH.dtValue, IH.iInvoiceId
