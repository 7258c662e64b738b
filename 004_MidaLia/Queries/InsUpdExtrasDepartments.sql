/* InsUpdExtrasDepartments: 0 = does the row exist, 1 = insert, 2 = update (CAgent.TblRepl); not replicated: sDeptDesc_1, sDesc_1 */
SELECT count(*) FROM ExtrasDepartments WHERE iItemId = @iItemId and iDeptId = @iDeptId
~
INSERT INTO ExtrasDepartments (iItemId, bActive, dtRepl, iBonType, iDeptId, iFireType, iFlag, iParentDeptId, iSort, sColor, sDeptDesc, sDesc, sPic)
VALUES (@iItemId, @bActive, '@dtRepl', @iBonType, @iDeptId, @iFireType, @iFlag, @iParentDeptId, @iSort, '@sColor', '@sDeptDesc', '@sDesc', '@sPic')
~
UPDATE ExtrasDepartments SET bActive = @bActive, dtRepl = '@dtRepl', iBonType = @iBonType, iFireType = @iFireType, iFlag = @iFlag, iParentDeptId = @iParentDeptId, iSort = @iSort, sColor = '@sColor', sDeptDesc = '@sDeptDesc', sDesc = '@sDesc', sPic = '@sPic'
WHERE iItemId = @iItemId and iDeptId = @iDeptId
