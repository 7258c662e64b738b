/* InsUpdResTerms: 0 = does the row exist, 1 = insert, 2 = update (CAgent.TblRepl) */
SELECT count(*) FROM ResTerms WHERE iItemId = @iItemId and iLineId = @iLineId
~
INSERT INTO ResTerms (iItemId, bActive, dtRepl, ieLineType, iFlag_eOrderLineType, iFlag_eOrderType2, iItemBranchId, iLang, iLineId, iSalesSegment, iSelfCustField_0, iSort, lstDepts, lstSIs, sValue_0)
VALUES (@iItemId, @bActive, '@dtRepl', @ieLineType, @iFlag_eOrderLineType, @iFlag_eOrderType2, @iItemBranchId, @iLang, @iLineId, @iSalesSegment, @iSelfCustField_0, @iSort, '@lstDepts', '@lstSIs', '@sValue_0')
~
UPDATE ResTerms SET bActive = @bActive, dtRepl = '@dtRepl', ieLineType = @ieLineType, iFlag_eOrderLineType = @iFlag_eOrderLineType, iFlag_eOrderType2 = @iFlag_eOrderType2, iItemBranchId = @iItemBranchId, iLang = @iLang, iSalesSegment = @iSalesSegment, iSelfCustField_0 = @iSelfCustField_0, iSort = @iSort, lstDepts = '@lstDepts', lstSIs = '@lstSIs', sValue_0 = '@sValue_0'
WHERE iItemId = @iItemId and iLineId = @iLineId
