
/* 0 */
SELECT R.iItemId, R.iOrderId, R.iLineId as iReservationLineId, R.iSubItemId, R.iRoomId, R.dtStart, R.dtEnd, O.iClientId, ifnull(O.iAgentId, 0) as iAgentId,
ifnull(O.iCurrency, @iCountryCurrency) as iCurrency, ifnull(nullif(O.cExchangeRate, 0), 1) as cExchangeRate, ifnull(O.bMonthly, 0) as bMonthly, ifnull(O.cAgentFixed, 0) as cAgentFixed,
ifnull(O.cPropertyOwnerFixed, 0) as cPropertyOwnerFixed, ifnull(R.cUnitPrice, 0) as cUnitPrice, ifnull(R.cPrice, 0) as cLina_1, ifnull(R.cPrice, 0) as cAmount,
ifnull(RLL.iLineId, -1) as iMonthIndex, ifnull(RLL.iLineId, 0) as RLL_iLineId, ifnull(RLL.cPaid_ByClient, 0) as cPaid_ByClient, 0.0 as cPaid,
case when ifnull(R.bCoupon, 0) = 1 then ifnull(R.cPrice, 0) else 0 end as cLina_CouponsOnly_ForiegnCurrency, 0 as iInvoiceType, 0 as iInvoiceInternalKey,
R.iLineId as iRefId, 1 as iRefType, ifnull(O.iStatus, 0) as iStatus, ifnull(O.sRemark, '') as sRemark, ifnull(J3_POwner.iLeftId, 0) as iPropertyOwnerId
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join ResLinesLines RLL on RLL.iItemId = R.iItemId and RLL.iReservationLineId = R.iLineId
left join tblJoins J3_POwner on J3_POwner.iItemId = R.iItemId and J3_POwner.iJoinType = 3 and J3_POwner.iRightId = R.iRoomId and ifnull(J3_POwner.bActive, 1) = 1
WHERE R.iItemId = @iItemId and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and date(R.dtStart) <= '@dtEnd' and date(R.dtEnd) >= '@dtStart'
and (@bByInvoices = 0 or exists (select 1 from InvoiceLines IL where IL.iRefType = 1 and IL.iRefId = R.iLineId))
ORDER BY R.iRoomId, R.iLineId, RLL.iLineId
~
/* 1 */
SELECT R.iItemId, R.iOrderId, R.iLineId as iReservationLineId, R.iSubItemId, R.iRoomId, R.dtStart, R.dtEnd, O.iClientId, ifnull(O.iAgentId, 0) as iAgentId,
ifnull(O.iCurrency, @iCountryCurrency) as iCurrency, ifnull(nullif(O.cExchangeRate, 0), 1) as cExchangeRate, ifnull(O.bMonthly, 0) as bMonthly, ifnull(O.cAgentFixed, 0) as cAgentFixed,
ifnull(O.cPropertyOwnerFixed, 0) as cPropertyOwnerFixed, ifnull(R.cUnitPrice, 0) as cUnitPrice, ifnull(R.cPrice, 0) as cLina_1, ifnull(R.cPrice, 0) as cAmount,
ifnull(RLL.iLineId, -1) as iMonthIndex, ifnull(RLL.iLineId, 0) as RLL_iLineId, ifnull(RLL.cPaid_ByClient, 0) as cPaid_ByClient, 0.0 as cPaid,
case when ifnull(R.bCoupon, 0) = 1 then ifnull(R.cPrice, 0) else 0 end as cLina_CouponsOnly_ForiegnCurrency, 0 as iInvoiceType, 0 as iInvoiceInternalKey,
R.iLineId as iRefId, 1 as iRefType, ifnull(O.iStatus, 0) as iStatus, ifnull(O.sRemark, '') as sRemark, ifnull(J3_POwner.iLeftId, 0) as iPropertyOwnerId
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join ResLinesLines RLL on RLL.iItemId = R.iItemId and RLL.iReservationLineId = R.iLineId
left join tblJoins J3_POwner on J3_POwner.iItemId = R.iItemId and J3_POwner.iJoinType = 3 and J3_POwner.iRightId = R.iRoomId and ifnull(J3_POwner.bActive, 1) = 1
WHERE R.iItemId = @iItemId and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and date(R.dtStart) <= '@dtEnd' and date(R.dtEnd) >= '@dtStart'
ORDER BY R.iRoomId, R.dtStart
~
/* 2 */
SELECT A.iItemId, A.iOrderId, A.iLineId as iAddsLineId, ifnull(A.iReservationLineId, 0) as iReservationLineId, ifnull(A.iSubItemId, 0) as iSubItemId, ifnull(A.iRoomId, 0) as iRoomId,
O.iClientId, ifnull(O.iCurrency, @iCountryCurrency) as iCurrency, ifnull(nullif(O.cExchangeRate, 0), 1) as cExchangeRate, ifnull(A.cAdds, 0) as cAmount, ifnull(A.sAdds, '') as sRemark,
ifnull(AL.iLineId, -1) as iMonthIndex, ifnull(AL.cPaid_ByClient, 0) as cPaid_ByClient, 0.0 as cPaid, A.dtValue as dtStart, A.dtValue as dtEnd, ifnull(J3_POwner.iLeftId, 0) as iPropertyOwnerId
FROM Adds A inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType
left join AddsLinesLines AL on AL.iItemId = A.iItemId and AL.iAddsLineId = A.iLineId
left join tblJoins J3_POwner on J3_POwner.iItemId = A.iItemId and J3_POwner.iJoinType = 3 and J3_POwner.iRightId = A.iRoomId and ifnull(J3_POwner.bActive, 1) = 1
WHERE A.iItemId = @iItemId and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and ifnull(A.iLineStatus, 1) = 1
and date(case when A.dtValue is null or A.dtValue < '2001-01-01' then O.dtStart else A.dtValue end) between '@dtStart' and '@dtEnd'
ORDER BY A.iRoomId, A.iLineId
~
/* 3 */
SELECT A.iItemId, A.iOrderId, A.iLineId as iAddsLineId, ifnull(A.iReservationLineId, 0) as iReservationLineId, ifnull(A.iSubItemId, 0) as iSubItemId, ifnull(A.iRoomId, 0) as iRoomId,
O.iClientId, ifnull(O.iCurrency, @iCountryCurrency) as iCurrency, ifnull(nullif(O.cExchangeRate, 0), 1) as cExchangeRate, ifnull(A.cAdds, 0) as cAmount, ifnull(A.sAdds, '') as sRemark,
ifnull(AL.iLineId, -1) as iMonthIndex, ifnull(AL.cPaid_ByClient, 0) as cPaid_ByClient, 0.0 as cPaid, A.dtValue as dtStart, A.dtValue as dtEnd, ifnull(J3_POwner.iLeftId, 0) as iPropertyOwnerId
FROM Adds A inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType
left join AddsLinesLines AL on AL.iItemId = A.iItemId and AL.iAddsLineId = A.iLineId
left join tblJoins J3_POwner on J3_POwner.iItemId = A.iItemId and J3_POwner.iJoinType = 3 and J3_POwner.iRightId = A.iRoomId and ifnull(J3_POwner.bActive, 1) = 1
WHERE A.iItemId = @iItemId and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and ifnull(A.iLineStatus, 1) = 1
and date(case when A.dtValue is null or A.dtValue < '2001-01-01' then O.dtStart else A.dtValue end) between '@dtStart' and '@dtEnd'
and ifnull(A.iRoomId, 0) > 0
ORDER BY A.iRoomId, A.iLineId
~
/* 4 */
SELECT IL.iItemId, IH.iInvoiceInternalKey, IH.iInvoiceType, IH.iOrderId, IL.iRefType, IL.iRefId, ifnull(IL.iRefId2, 0) as iMonthIndex, IL.cAmount, ifnull(nullif(IL.cExchangeRate, 0), 1) as cExchangeRate, IL.iCurrency
FROM InvoiceLines IL inner join InvoiceHeader IH on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey
WHERE ifnull(IH.bStatus, 1) = 1 and IL.iRefType = 1 and IL.iRefId = @iReservationsLineId and IH.iOrderId = @iOrderId
~
/* 5 */
SELECT IL.iItemId, IH.iInvoiceInternalKey, IH.iInvoiceType, IH.iOrderId, IL.iRefType, IL.iRefId, ifnull(IL.iRefId2, 0) as iMonthIndex, IL.cAmount, ifnull(nullif(IL.cExchangeRate, 0), 1) as cExchangeRate, IL.iCurrency
FROM InvoiceLines IL inner join InvoiceHeader IH on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey
WHERE ifnull(IH.bStatus, 1) = 1 and IL.iRefType = 1 and IL.iRefId = @iReservationsLineId and ifnull(IL.iRefId2, 0) = @iMonthIndex
~
/* 6 */
SELECT ifnull(sum(IL.cAmount * ifnull(nullif(IL.cExchangeRate, 0), 1)), 0) as cPaid
FROM InvoiceLines IL inner join InvoiceHeader IH on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey
WHERE ifnull(IH.bStatus, 1) = 1 and IL.iRefType = 2 and IL.iRefId = @iAddsLineId and @iMonthIndex < 0
~
/* 7 */
SELECT ifnull(sum(IL.cAmount * ifnull(nullif(IL.cExchangeRate, 0), 1)), 0) as cPaid
FROM InvoiceLines IL inner join InvoiceHeader IH on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey
WHERE ifnull(IH.bStatus, 1) = 1 and IL.iRefType = 2 and IL.iRefId = @iAddsLineId and ifnull(IL.iRefId2, 0) = @iMonthIndex
~
/* 8 */
SELECT ifnull(sum(IL.cAmount * ifnull(nullif(IL.cExchangeRate, 0), 1)), 0) as cPaid
FROM InvoiceLines IL inner join InvoiceHeader IH on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey
WHERE ifnull(IH.bStatus, 1) = 1 and IL.iRefType = 1 and IL.iRefId = @iRefId and (@iMonthIndex = 0 or ifnull(IL.iRefId2, 0) = @iMonthIndex)
~
/* 9 */
SELECT R.iItemId, R.iOrderId, R.iLineId as iReservationLineId, R.iSubItemId, R.iRoomId, R.dtStart, R.dtEnd, O.iClientId, ifnull(O.iAgentId, 0) as iAgentId,
ifnull(O.iCurrency, @iCountryCurrency) as iCurrency, ifnull(nullif(O.cExchangeRate, 0), 1) as cExchangeRate, ifnull(O.bMonthly, 0) as bMonthly, ifnull(O.cAgentFixed, 0) as cAgentFixed,
ifnull(O.cPropertyOwnerFixed, 0) as cPropertyOwnerFixed, ifnull(R.cUnitPrice, 0) as cUnitPrice, ifnull(R.cPrice, 0) as cLina_1, ifnull(R.cPrice, 0) as cAmount,
ifnull(RLL.iLineId, -1) as iMonthIndex, ifnull(RLL.iLineId, 0) as RLL_iLineId, ifnull(RLL.cPaid_ByClient, 0) as cPaid_ByClient, 0.0 as cPaid,
case when ifnull(R.bCoupon, 0) = 1 then ifnull(R.cPrice, 0) else 0 end as cLina_CouponsOnly_ForiegnCurrency, 0 as iInvoiceType, 0 as iInvoiceInternalKey,
R.iLineId as iRefId, 1 as iRefType, ifnull(O.iStatus, 0) as iStatus, ifnull(O.sRemark, '') as sRemark, ifnull(J3_POwner.iLeftId, 0) as iPropertyOwnerId
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join ResLinesLines RLL on RLL.iItemId = R.iItemId and RLL.iReservationLineId = R.iLineId
left join tblJoins J3_POwner on J3_POwner.iItemId = R.iItemId and J3_POwner.iJoinType = 3 and J3_POwner.iRightId = R.iRoomId and ifnull(J3_POwner.bActive, 1) = 1
WHERE R.iItemId = @iItemId and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and date(R.dtStart) <= '@dtEnd' and date(R.dtEnd) >= '@dtStart'
and date(R.dtStart) >= date('@dtStart', '-2 year')
ORDER BY R.iOrderId, R.iLineId
~
/* 10 */
SELECT A.iItemId, A.iOrderId, A.iLineId as iAddsLineId, ifnull(A.iReservationLineId, 0) as iReservationLineId, ifnull(A.iSubItemId, 0) as iSubItemId, ifnull(A.iRoomId, 0) as iRoomId,
O.iClientId, ifnull(O.iCurrency, @iCountryCurrency) as iCurrency, ifnull(nullif(O.cExchangeRate, 0), 1) as cExchangeRate, ifnull(A.cAdds, 0) as cAmount, ifnull(A.sAdds, '') as sRemark,
ifnull(AL.iLineId, -1) as iMonthIndex, ifnull(AL.cPaid_ByClient, 0) as cPaid_ByClient, 0.0 as cPaid, A.dtValue as dtStart, A.dtValue as dtEnd, ifnull(J3_POwner.iLeftId, 0) as iPropertyOwnerId
FROM Adds A inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType
left join AddsLinesLines AL on AL.iItemId = A.iItemId and AL.iAddsLineId = A.iLineId
left join tblJoins J3_POwner on J3_POwner.iItemId = A.iItemId and J3_POwner.iJoinType = 3 and J3_POwner.iRightId = A.iRoomId and ifnull(J3_POwner.bActive, 1) = 1
WHERE A.iItemId = @iItemId and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and ifnull(A.iLineStatus, 1) = 1
and date(case when A.dtValue is null or A.dtValue < '2001-01-01' then O.dtStart else A.dtValue end) between '@dtStart' and '@dtEnd'
ORDER BY A.iOrderId, A.iLineId
