
~
~
~
~
~
~
~
~
~
~
~
/* 11 */
SELECT min(IT.iCurrency) as iMinCurrency, max(IT.iCurrency) as iMaxCurrency, ifnull(sum(IT.cAmount), 0) as cAmount_1, ifnull(sum(IT.cAmount * ifnull(nullif(IT.cExchangeRate, 0), 1)), 0) as cAmount
FROM InvoiceTender IT inner join InvoiceHeader IH on IH.iItemId = IT.iItemId and IH.iInvoiceInternalKey = IT.iInvoiceInternalKey
WHERE (IH.iResItemId = @iItemId or IH.iItemId = @iItemId) and IH.iOrderId = @iOrderId and ifnull(IH.bStatus, 1) = 1
