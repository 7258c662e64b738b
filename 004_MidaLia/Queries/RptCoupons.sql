
/* 0 */
SELECT R.iItemId, R.iOrderId, R.dtStart, R.iSubItemId, R.iRoomId, ifnull(S.sName, '') as sSIName, R.cPrice, ifnull(RLL.sCouponNo, '') as sCouponNo, ifnull(RLL.bCouponRecieved, 0) as bCouponRecieved,
ifnull(RLL.iCouponInvoiceId, 0) as iCouponInvoiceId, ifnull(RLL.iCouponId, 0) as iCouponId, ifnull(CT.sDesc, '') as sCouponDesc, ifnull(CT.iCouponType, 0) as iCouponType, ifnull(CT.bMyCoupon, 0) as bMyCoupon,
ifnull(CT.iCouponCompanyId, 0) as iCouponCompanyId, cast(ifnull(CT.iCouponCompanyId, 0) as text) as sCouponCompanyId, ifnull(CC.sFullName, '') as sCouponCompany,
1 as iTblLineId, R.iLineId as iTblIndex
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
inner join ResLinesLines RLL on RLL.iItemId = R.iItemId and RLL.iReservationLineId = R.iLineId and ifnull(RLL.iCouponId, 0) > 0
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join CouponTypes CT on CT.iItemId = R.iItemId and CT.iCouponId = RLL.iCouponId
left join Clients CC on CC.iItemId = ifnull(O.iParentItemId, O.iItemId) and CC.iClientId = CT.iCouponCompanyId
WHERE (R.iItemId = @iItemId or (@bHeadOffice = 1 and R.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(O.iStatus, 1) > 0 and (@iCouponId <= 0 or RLL.iCouponId = @iCouponId) and date(R.dtStart) between '@dtStart' and '@dtEnd'
UNION ALL
SELECT A.iItemId, A.iOrderId, ifnull(A.dtValue, O.dtStart), ifnull(A.iSubItemId, 0), ifnull(A.iRoomId, 0), ifnull(E.sDesc, ''), A.cAdds, ifnull(A.sCouponNo, ''), ifnull(A.bCouponRecieved, 0),
ifnull(A.iCouponInvoiceId, 0), A.iCouponId, ifnull(CT.sDesc, ''), ifnull(CT.iCouponType, 0), ifnull(CT.bMyCoupon, 0),
ifnull(CT.iCouponCompanyId, 0), cast(ifnull(CT.iCouponCompanyId, 0) as text), ifnull(CC.sFullName, ''),
2, A.iLineId
FROM Adds A inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType
left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId
left join CouponTypes CT on CT.iItemId = A.iItemId and CT.iCouponId = A.iCouponId
left join Clients CC on CC.iItemId = ifnull(O.iParentItemId, O.iItemId) and CC.iClientId = CT.iCouponCompanyId
WHERE (A.iItemId = @iItemId or (@bHeadOffice = 1 and A.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and ifnull(A.iCouponId, 0) > 0 and ifnull(O.iStatus, 1) > 0 and ifnull(A.iLineStatus, 1) = 1 and (@iCouponId <= 0 or A.iCouponId = @iCouponId)
and date(case when A.dtValue is null or A.dtValue < '2001-01-01' then O.dtStart else A.dtValue end) between '@dtStart' and '@dtEnd'
ORDER BY 13, 1, 2
