/* InsUpdInvoiceTender: 0 = does the row exist, 1 = insert, 2 = update (CAgent.TblRepl) */
SELECT count(*) FROM InvoiceTender WHERE iItemId = @iItemId and iInvoiceInternalKey = @iInvoiceInternalKey and iLineId = @iLineId
~
INSERT INTO InvoiceTender (iItemId, cAmount, cExchangeRate, cLineAmount, dtRepl, iCurrency, iDepositId, iInvoiceInternalKey, iLineId, iTenderId, sDesc, sDetails)
VALUES (@iItemId, @cAmount, @cExchangeRate, @cLineAmount, '@dtRepl', @iCurrency, @iDepositId, @iInvoiceInternalKey, @iLineId, @iTenderId, '@sDesc', '@sDetails')
~
UPDATE InvoiceTender SET cAmount = @cAmount, cExchangeRate = @cExchangeRate, cLineAmount = @cLineAmount, dtRepl = '@dtRepl', iCurrency = @iCurrency, iDepositId = @iDepositId, iTenderId = @iTenderId, sDesc = '@sDesc', sDetails = '@sDetails'
WHERE iItemId = @iItemId and iInvoiceInternalKey = @iInvoiceInternalKey and iLineId = @iLineId
