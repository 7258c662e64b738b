/* InsUpdMsgs: 0 = does the row exist, 1 = insert, 2 = update (CAgent.TblRepl) */
SELECT count(*) FROM Msgs WHERE iMsgId = @iMsgId and iLang = @iLang
~
INSERT INTO Msgs (iMsgId, iLang, sMsg, dtRepl)
VALUES (@iMsgId, @iLang, '@sMsg', '@dtRepl')
~
UPDATE Msgs SET sMsg = '@sMsg', dtRepl = '@dtRepl'
WHERE iMsgId = @iMsgId and iLang = @iLang
