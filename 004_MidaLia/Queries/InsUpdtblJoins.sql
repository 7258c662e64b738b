/* InsUpdtblJoins: 0 = does the row exist, 1 = insert, 2 = update (CAgent.TblRepl) */
SELECT count(*) FROM tblJoins WHERE iItemId = @iItemId and iLineId = @iLineId
~
INSERT INTO tblJoins (iItemId, bActive, dtRepl, iJoinType, iLeftId, iLineId, iLocker, iRightId, sText)
VALUES (@iItemId, @bActive, '@dtRepl', @iJoinType, @iLeftId, @iLineId, @iLocker, @iRightId, '@sText')
~
UPDATE tblJoins SET bActive = @bActive, dtRepl = '@dtRepl', iJoinType = @iJoinType, iLeftId = @iLeftId, iLocker = @iLocker, iRightId = @iRightId, sText = '@sText'
WHERE iItemId = @iItemId and iLineId = @iLineId
