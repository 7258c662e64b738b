/* InsUpdDictionary: 0 = does the row exist, 1 = insert, 2 = update (CAgent.TblRepl) */
SELECT count(*) FROM Dictionary WHERE sKey = '@sKey' and iLang = @iLang
~
INSERT INTO Dictionary (sKey, iLang, sTranslation, dtRepl)
VALUES ('@sKey', @iLang, '@sTranslation', '@dtRepl')
~
UPDATE Dictionary SET sTranslation = '@sTranslation', dtRepl = '@dtRepl'
WHERE sKey = '@sKey' and iLang = @iLang
