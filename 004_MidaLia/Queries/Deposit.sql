
/* 0 */
SELECT D.iItemId, D.iDepositId, D.dtDate, D.iHPIndex, D.iResItemId, D.iUpdateBy, IT.iInvoiceInternalKey, IT.iTenderId, IT.cAmount, IT.iCurrency, IT.sDetails
FROM Deposits D left join InvoiceTender IT on IT.iItemId = D.iItemId and IT.iDepositId = D.iDepositId
WHERE (D.iItemId = @iItemId or (@bHeadOffice = 1 and D.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and (@iHPIndex <= 0 or D.iHPIndex = @iHPIndex) and ifnull(D.iLineStatus, 1) = 1 and date(D.dtDate) between '@dtStart' and '@dtEnd'
ORDER BY D.iDepositId
~
~
~
~
~
~
~
~
/* 8 */
SELECT IT.iItemId, IT.iInvoiceInternalKey, IT.iLineId, IT.iTenderId, IT.cAmount, IT.iCurrency, IT.sDetails, 0 as iInvoiceType, 0 as iInvoiceId, IT.dtRepl as dtCreated, 0 as iResItemId, 0 as iCashRegistrNo
FROM InvoiceTender IT inner join Deposits D on D.iItemId = IT.iItemId and D.iDepositId = IT.iDepositId
WHERE IT.iItemId = @iInvoiceItemId and IT.iDepositId = @iDepositId and (@iHPIndex <= 0 or D.iHPIndex = @iHPIndex) and (@bHeadOffice = 1 or ifnull(D.iResItemId, @iResItemId) = @iResItemId)
ORDER BY IT.iInvoiceInternalKey, IT.iLineId
