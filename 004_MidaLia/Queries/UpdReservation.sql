
/* 0 */
INSERT INTO Reservations (iItemId, iOrderId, iLineType, iLineId, iResLineId, iSubItemId, iRoomId, dtStart, dtEnd, iAdults, iChilds, iInfants, cPrice, cUnitPrice, cDiscount, bCoupon, bBlock, iClientId, iRoomStatus, iLineStatus, iBoardBase, sRemark, sOperationRemark, sCheckInTime, sCheckOutTime, iStatus, dtCreated, dtUpdate, dtRepl, iUpdateBy)
VALUES (@iItemId, @iOrderId, @iLineType, (select ifnull(max(R.iLineId), 0) + 1 from Reservations R where R.iItemId = @iItemId), @iResLineId, @iSubItemId, @iRoomId, @dtStart, @dtEnd, @iAdults, @iChilds, @iInfants, @cPrice, @cUnitPrice, @cDiscount, @bCoupon, @bBlock, @iClientId, @iRoomStatus, 1, @iBoardBase, @sRemark, @sOperationRemark, @sCheckInTime, @sCheckOutTime, 1, '@dtCreated', '@dtUpdate', '@dtRepl', @iUpdateBy)
~
/* 1 */
UPDATE Reservations SET iResLineId = @iResLineId, iSubItemId = @iSubItemId, iRoomId = @iRoomId, dtStart = @dtStart, dtEnd = @dtEnd, iAdults = @iAdults, iChilds = @iChilds, iInfants = @iInfants,
cPrice = @cPrice, cUnitPrice = @cUnitPrice, cDiscount = @cDiscount, bCoupon = @bCoupon, bBlock = @bBlock, iClientId = @iClientId, iRoomStatus = @iRoomStatus, iLineStatus = @iLineStatus, iBoardBase = @iBoardBase,
sRemark = @sRemark, sOperationRemark = @sOperationRemark, sCheckInTime = @sCheckInTime, sCheckOutTime = @sCheckOutTime, dtUpdate = '@dtUpdate', dtRepl = '@dtRepl', iUpdateBy = @iUpdateBy
WHERE iItemId = @iItemId and iOrderId = @iOrderId and iLineType = @iLineType and iLineId = @iLineId
~
/* 2 */
INSERT INTO Adds (iItemId, iOrderId, iLineType, iLineId, iResLineId, iReservationLineId, iExtraId, sAdds, cAdds, iQty, cUnitPrice, cDiscount, iQty_Adult, cUnitPrice_Adult, iQty_Child, cUnitPrice_Child, iDebitType, iCurrency, dtValue, sRemark, bCoupon, iCouponItemId, iCouponId, sCouponNo, bIsPackageHeader, iPackageId, iPackageParentLineId, iSubItemId, iRoomId, iPriceCategory, iClientId, iChildIndex, iLineStatus, dtCreated, iCreatedBy, dtUpdate, iUpdateBy, dtRepl)
VALUES (@iItemId, @iOrderId, @iLineType, (select ifnull(max(A.iLineId), 0) + 1 from Adds A where A.iItemId = @iItemId), @iResLineId, @iReservationLineId, @iExtraId, @sAdds, @cAdds, @iQty, @cUnitPrice, @cDiscount, @iQty_Adult, @cUnitPrice_Adult, @iQty_Child, @cUnitPrice_Child, @iDebitType, @iCurrency, @dtValue, @sRemark, @bCoupon, @iCouponItemId, @iCouponId, @sCouponNo, @bIsPackageHeader, @iPackageId, @iPackageParentLineId, @iSubItemId, @iRoomId, @iPriceCategory, @iClientId, @iChildIndex, 1, '@dtCreated', @iCreatedBy, '@dtUpdate', @iUpdateBy, '@dtRepl')
~
/* 3 */
UPDATE Adds SET iResLineId = @iResLineId, iReservationLineId = @iReservationLineId, iExtraId = @iExtraId, sAdds = @sAdds, cAdds = @cAdds, iQty = @iQty, cUnitPrice = @cUnitPrice, cDiscount = @cDiscount,
iQty_Adult = @iQty_Adult, cUnitPrice_Adult = @cUnitPrice_Adult, iQty_Child = @iQty_Child, cUnitPrice_Child = @cUnitPrice_Child, iDebitType = @iDebitType, iCurrency = @iCurrency, dtValue = @dtValue, sRemark = @sRemark,
bCoupon = @bCoupon, iCouponItemId = @iCouponItemId, iCouponId = @iCouponId, sCouponNo = @sCouponNo, iSubItemId = @iSubItemId, iRoomId = @iRoomId, iPriceCategory = @iPriceCategory, iClientId = @iClientId,
iLineStatus = @iLineStatus, dtUpdate = '@dtUpdate', iUpdateBy = @iUpdateBy, dtRepl = '@dtRepl'
WHERE iItemId = @iItemId and iOrderId = @iOrderId and iLineType = @iLineType and iLineId = @iLineId
~
/* 4 */
SELECT max(R.iLineId) FROM Reservations R WHERE R.iItemId = @iItemId and R.iOrderId = @iOrderId and R.iLineType = @iLineType
~
/* 5 */
SELECT max(A.iLineId) FROM Adds A WHERE A.iItemId = @iItemId and A.iOrderId = @iOrderId and A.iLineType = @iLineType
