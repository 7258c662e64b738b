/* 0: card payments (tender lines with card details) of the documents made in the range */
SELECT H.iItemId, H.iInvoiceId, H.iInvoiceType, H.dtCreated, ifnull(C.sFullName, '') as sFullName, T.sDesc, T.sDetails, T.cLineAmount, T.iCurrency
FROM InvoiceTender T inner join InvoiceHeader H on H.iItemId = T.iItemId and H.iInvoiceInternalKey = T.iInvoiceInternalKey
left join Clients C on C.iItemId = @iRealParentItemId and C.iClientId = H.iClientId
WHERE H.iItemId = @iItemId and ifnull(T.sDetails, '') <> '' and date(H.dtCreated) >= date(@dtStart) and date(H.dtCreated) < date(@dtEnd)
ORDER BY H.dtCreated, H.iInvoiceId
