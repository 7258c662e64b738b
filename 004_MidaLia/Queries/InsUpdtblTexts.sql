/* InsUpdtblTexts: 0 = does the row exist, 1 = insert, 2 = update (CAgent.TblRepl) */
SELECT count(*) FROM tblTexts WHERE iItemId = @iItemId and iRefType = @iRefType and iRefId = @iRefId
~
INSERT INTO tblTexts (iItemId, dtRepl, iRefId, iRefType, sRemark, sText)
VALUES (@iItemId, '@dtRepl', @iRefId, @iRefType, '@sRemark', '@sText')
~
UPDATE tblTexts SET dtRepl = '@dtRepl', sRemark = '@sRemark', sText = '@sText'
WHERE iItemId = @iItemId and iRefType = @iRefType and iRefId = @iRefId
