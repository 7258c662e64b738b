/* 0: the documents' lines of the extras of one sub department (@iKey) in the range, per extra */
SELECT E.iExtraId, E.sDesc, sum(L.iQty) as iQty, sum(L.cLineAmount) as cLineAmount
FROM InvoiceLines L inner join InvoiceHeader H on H.iItemId = L.iItemId and H.iInvoiceInternalKey = L.iInvoiceInternalKey
inner join ItemExtrasPriceList E on E.iItemId = L.iItemId and E.iExtraId = L.iItemInternalKey
WHERE L.iItemId = @iItemId and E.iSubDeptId = @iKey and date(H.dtCreated) >= date(@dtStart) and date(H.dtCreated) < date(@dtEnd)
GROUP BY E.iExtraId, E.sDesc
ORDER BY 4 desc
