/* InsUpdMonths: 0 = does the row exist, 1 = insert, 2 = update (CAgent.TblRepl) */
SELECT count(*) FROM Months WHERE iLang = @iLang and iMonth = @iMonth
~
INSERT INTO Months (iItemId, dtRepl, iDays, iLang, iMonth, sDesc)
VALUES (@iItemId, '@dtRepl', @iDays, @iLang, @iMonth, '@sDesc')
~
UPDATE Months SET iItemId = @iItemId, dtRepl = '@dtRepl', iDays = @iDays, sDesc = '@sDesc'
WHERE iLang = @iLang and iMonth = @iMonth
