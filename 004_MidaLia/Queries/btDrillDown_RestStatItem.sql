/* 0: the documents' lines of one extra (@iKey) in the range */
SELECT H.iInvoiceId, H.dtCreated, L.sDesc, L.iQty, L.cUnitPrice, L.cLineAmount
FROM InvoiceLines L inner join InvoiceHeader H on H.iItemId = L.iItemId and H.iInvoiceInternalKey = L.iInvoiceInternalKey
WHERE L.iItemId = @iItemId and L.iItemInternalKey = @iKey and date(H.dtCreated) >= date(@dtStart) and date(H.dtCreated) < date(@dtEnd)
ORDER BY H.dtCreated
