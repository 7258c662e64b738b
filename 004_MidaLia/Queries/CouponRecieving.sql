
~
/* 1 */
SELECT RLL.iReservationLineId, RLL.iLineId, RLL.iCouponId, RLL.sCouponNo, ifnull(RLL.bCouponRecieved, 0) as bCouponRecieved
FROM ResLinesLines RLL inner join Reservations R on R.iItemId = RLL.iItemId and R.iLineId = RLL.iReservationLineId
WHERE RLL.iItemId = @iItemId and R.iOrderId = @iOrderId and (@iReservationsLineId <= 0 or RLL.iReservationLineId = @iReservationsLineId) and ifnull(RLL.iCouponId, 0) > 0
UNION ALL
SELECT A.iReservationLineId, A.iLineId, A.iCouponId, A.sCouponNo, ifnull(A.bCouponRecieved, 0)
FROM Adds A
WHERE A.iItemId = @iItemId and A.iOrderId = @iOrderId and (@iReservationsLineId <= 0 or A.iReservationLineId = @iReservationsLineId) and ifnull(A.bCoupon, 0) = 1 and ifnull(A.iLineStatus, 1) = 1
