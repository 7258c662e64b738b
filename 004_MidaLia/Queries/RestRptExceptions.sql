/* 0: dishes returned in the restaurant (remarks of kind RestaurantReturnDish = 24) in the range */
SELECT R.iItemId, R.iOrderId, R.iRefId, R.dtStart, R.sRemark
FROM tblRemarks R
WHERE R.iItemId = @iItemId and R.iRefType = 24 and ifnull(R.iLineStatus, 1) = 1 and date(ifnull(R.dtStart, R.dtRepl)) >= date(@dtStart) and date(ifnull(R.dtStart, R.dtRepl)) < date(@dtEnd)
ORDER BY ifnull(R.dtStart, R.dtRepl)
