
/* 0 */
SELECT T.iItemId, T.iTableId, T.sValue, T.dtRepl
FROM RestaurantTblsStatus T
WHERE T.iItemId = @iItemId and ifnull(T.dtRepl, '2000-01-01') >= '@dtRepl'
ORDER BY T.iTableId
~
/* 1 */
SELECT IL.iItemId, IL.iInvoiceInternalKey, IL.iLineId, IL.iItemInternalKey, IL.iQty, IL.sDesc, IL.cUnitPrice,
case when ifnull(IL.cUnitPrice, 0) * ifnull(IL.iQty, 0) = 0 then 0 else 100.0 * ifnull(IL.cDiscount, 0) / (IL.cUnitPrice * IL.iQty) end as cDiscountPercent,
ifnull(IL.iRefType, 0) as iRefType, ifnull(IL.iRefId, 0) as iRefId, ifnull(IL.iRefId2, 0) as iRefId2, IH.iHPIndex, IH.iCashRegistrNo
FROM InvoiceLines IL inner join InvoiceHeader IH on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey
WHERE IL.iItemId = @iItemId and IL.iInvoiceInternalKey = @iInvoiceInternalKey
ORDER BY IL.iLineId
~
~
~
~
/* 5 */
SELECT IL.iItemId, IL.iInvoiceInternalKey, IL.iLineId, IL.iItemInternalKey, IL.iQty, IL.sDesc, IL.cUnitPrice,
case when ifnull(IL.cUnitPrice, 0) * ifnull(IL.iQty, 0) = 0 then 0 else 100.0 * ifnull(IL.cDiscount, 0) / (IL.cUnitPrice * IL.iQty) end as cDiscountPercent,
ifnull(IL.iRefType, 0) as iRefType, ifnull(IL.iRefId, 0) as iRefId, ifnull(IL.iRefId2, 0) as iRefId2, IH.iHPIndex, IH.iCashRegistrNo
FROM InvoiceLines IL inner join InvoiceHeader IH on IH.iItemId = IL.iItemId and IH.iInvoiceInternalKey = IL.iInvoiceInternalKey
WHERE IL.iItemId = @iItemId and IL.iInvoiceInternalKey = @iInvoiceInternalKey
ORDER BY IL.iLineId
