/* 0: the items (hotels, branches) of the chain */
SELECT I.iItemId, I.sName, I.sFullName, I.iParentItemId, I.iInvoiceItemId, I.sHPNumber, I.sAddress, I.sCityName, I.sTel1, I.sEmailAdd, I.iItemType, I.iStatus
FROM Items I
WHERE I.iItemId = @iRealParentItemId or I.iParentItemId = @iRealParentItemId or I.iItemId = @iItemId
ORDER BY I.iSort, I.iItemId
