/* InsUpdClientStatusTypes: 0 = does the row exist, 1 = insert, 2 = update (CAgent.TblRepl) */
SELECT count(*) FROM ClientStatusTypes WHERE iItemId = @iItemId and iStatusId = @iStatusId
~
INSERT INTO ClientStatusTypes (iItemId, dtRepl, iStatusId, sDesc)
VALUES (@iItemId, '@dtRepl', @iStatusId, '@sDesc')
~
UPDATE ClientStatusTypes SET dtRepl = '@dtRepl', sDesc = '@sDesc'
WHERE iItemId = @iItemId and iStatusId = @iStatusId
