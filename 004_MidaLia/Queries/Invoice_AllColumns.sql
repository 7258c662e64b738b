
/* 0 */
SELECT IH.*, 0 as cAdvance, IH.dtValue as dtPayment, 0 as iReservationsLineId, 0 as iRoomId
FROM InvoiceHeader IH
WHERE IH.iItemId = @iItemId
ORDER BY IH.iInvoiceInternalKey
~
/* 1 */
SELECT IL.*, 0 as iRefRoomId, 0 as iTaxDealType, IJ.iInvInternalKey, IJ.iBaseInvInternalKey
FROM InvoiceLines IL left join InvoiceJoin IJ on IJ.iItemId = IL.iItemId and IJ.iInvInternalKey = IL.iInvoiceInternalKey and IJ.iLineId = IL.iLineId
WHERE IL.iItemId = @iItemId and IL.iInvoiceInternalKey = @iInvoiceInternalKey
ORDER BY IL.iLineId
~
/* 2 */
SELECT IT.*
FROM InvoiceTender IT
WHERE IT.iItemId = @iItemId and IT.iInvoiceInternalKey = @iInvoiceInternalKey
ORDER BY IT.iLineId
