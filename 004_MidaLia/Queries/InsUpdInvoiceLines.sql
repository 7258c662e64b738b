/* InsUpdInvoiceLines: 0 = does the row exist, 1 = insert, 2 = update (CAgent.TblRepl); not replicated: cLineAmount_NoVat, iRefId2 */
SELECT count(*) FROM InvoiceLines WHERE iItemId = @iItemId and iInvoiceInternalKey = @iInvoiceInternalKey and iLineId = @iLineId
~
INSERT INTO InvoiceLines (iItemId, cAmount, cDiscount, cExchangeRate, cLineAmount, cUnitPrice, cVat, dtRepl, iBaseDocId, iBaseDocType, iCashRegistrNo, iCouponId, iCouponItemId, iCurrency, iHPIndex, iInvoiceInternalKey, iItemInternalKey, iLineId, iQty, iRefId, iRefType, iResItemId, sCouponNo, sDesc)
VALUES (@iItemId, @cAmount, @cDiscount, @cExchangeRate, @cLineAmount, @cUnitPrice, @cVat, '@dtRepl', @iBaseDocId, @iBaseDocType, @iCashRegistrNo, @iCouponId, @iCouponItemId, @iCurrency, @iHPIndex, @iInvoiceInternalKey, @iItemInternalKey, @iLineId, @iQty, @iRefId, @iRefType, @iResItemId, '@sCouponNo', '@sDesc')
~
UPDATE InvoiceLines SET cAmount = @cAmount, cDiscount = @cDiscount, cExchangeRate = @cExchangeRate, cLineAmount = @cLineAmount, cUnitPrice = @cUnitPrice, cVat = @cVat, dtRepl = '@dtRepl', iBaseDocId = @iBaseDocId, iBaseDocType = @iBaseDocType, iCashRegistrNo = @iCashRegistrNo, iCouponId = @iCouponId, iCouponItemId = @iCouponItemId, iCurrency = @iCurrency, iHPIndex = @iHPIndex, iItemInternalKey = @iItemInternalKey, iQty = @iQty, iRefId = @iRefId, iRefType = @iRefType, iResItemId = @iResItemId, sCouponNo = '@sCouponNo', sDesc = '@sDesc'
WHERE iItemId = @iItemId and iInvoiceInternalKey = @iInvoiceInternalKey and iLineId = @iLineId
