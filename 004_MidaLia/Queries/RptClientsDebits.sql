
/* 0 */
SELECT O.iItemId, O.iClientId, ifnull(C.sFullName, '') as sFullName,
sum(ifnull(O.cTotal, O.cPrice) * case when O.iCurrency > 0 then ifnull(nullif(O.cExchangeRate, 0), 1) else 1 end) as cIHInvoices, sum(ifnull(O.cTotal, O.cPrice)) as cIHInvoices_Forign,
ifnull((select sum(IT.cAmount * ifnull(nullif(IT.cExchangeRate, 0), 1)) from tmpInvoices TI inner join InvoiceHeader IH on IH.iItemId = TI.iItemId and IH.iInvoiceInternalKey = TI.iInvoiceInternalKey inner join InvoiceTender IT on IT.iItemId = IH.iItemId and IT.iInvoiceInternalKey = IH.iInvoiceInternalKey where IH.iClientId = O.iClientId), 0) as cIHReciepts,
0.0 as cIHReciepts_Forign, min(O.iCurrency) as iMinCurrency, max(O.iCurrency) as iMaxCurrency, 0 as iMinTenderCurrency, 0 as iMaxTenderCurrency
FROM Orders O left join Clients C on C.iItemId = ifnull(O.iParentItemId, O.iItemId) and C.iClientId = O.iClientId
WHERE O.iItemId = @iItemId and O.iOrderId > 0 and ifnull(O.iStatus, 1) > 0 and O.iLineType = 0 and date(O.dtStart) between '@dtStart' and '@dtEnd' and date(O.dtStart) <= '@dtNow'
GROUP BY O.iItemId, O.iClientId, C.sFullName
ORDER BY C.sFullName
~
/* 1 */
SELECT IH.iItemId, IH.iClientId, ifnull(sum(IT.cAmount), 0) as ITAmount_Forign, min(IT.iCurrency) as iMinCurrency, max(IT.iCurrency) as iMaxCurrency
FROM tmpInvoices TI inner join InvoiceHeader IH on IH.iItemId = TI.iItemId and IH.iInvoiceInternalKey = TI.iInvoiceInternalKey
inner join InvoiceTender IT on IT.iItemId = IH.iItemId and IT.iInvoiceInternalKey = IH.iInvoiceInternalKey
GROUP BY IH.iItemId, IH.iClientId
