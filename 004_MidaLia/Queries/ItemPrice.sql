
/* 0 */
SELECT P.*
FROM ItemPrice P
WHERE P.iItemId = @iItemId and P.iLineId = @iLineId
~
/* 1 */
SELECT iLineId
FROM ItemPrice
WHERE iItemId = @iItemId and iSubItemId = @iSubItemId and iPriceLevel = @iPriceLevel and ifnull(iCurrency, 0) = @iCurrency and ifnull(iBoardBase, 0) = @iBoardBase and ifnull(bActive, 1) = 1 and dtStart = '2001-01-01'
~
~
~
~
~
/* 6 */
SELECT iLineId
FROM ItemPrice
WHERE iItemId = @iItemId and iSubItemId = @iSubItemId and iPriceLevel = @iPriceLevel and ifnull(iCurrency, 0) = @iCurrency and ifnull(iBoardBase, 0) = @iBoardBase and ifnull(bActive, 1) = 1 and ifnull(bHolidayPriceList, 0) = 0 and date(dtStart) <= '@dtDate' and date(dtEnd) >= '@dtDate'
~
/* 7 */
SELECT P.*
FROM ItemPrice P
WHERE P.iItemId = @iItemId and P.iLineId = @iLineId
~
/* 8 */
SELECT iLineId
FROM ItemPrice
WHERE iItemId = @iItemId and iSubItemId = @iSubItemId and iPriceLevel = @iPriceLevel and ifnull(iCurrency, 0) = @iCurrency and ifnull(iBoardBase, 0) = @iBoardBase and ifnull(bActive, 1) = 1 and ifnull(bHolidayPriceList, 0) = 1
