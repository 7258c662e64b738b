
~
~
~
~
/* 4 */
SELECT A.iItemId, A.iOrderId, A.iLineId, A.iExtraId, ifnull(E.iExtraType, 0) as iExtraType, ifnull(E.iDeptId, 0) as iDeptId, ifnull(E.iSubDeptId, 0) as iSubDeptId, ifnull(D.sDesc, '') as sDeptDesc,
ifnull(A.sAdds, E.sDesc) as sAdds, ifnull(A.iQty, 0) as iQty, ifnull(A.cAdds, 0) as cAdds, ifnull(A.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) as cExtras, ifnull(E.cCost, 0) as cCost
FROM Adds A inner join Orders O on O.iItemId = A.iItemId and O.iOrderId = A.iOrderId and O.iLineType = A.iLineType
left join ItemExtrasPriceList E on E.iItemId = A.iItemId and E.iExtraId = A.iExtraId
left join ExtrasDepartments D on D.iItemId = E.iItemId and D.iDeptId = E.iDeptId
WHERE (A.iItemId = @iItemId or (@bHeadOffice = 1 and A.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iLineType = 0 and ifnull(O.iStatus, 1) > 0 and ifnull(A.iLineStatus, 1) = 1
and date(case when A.dtValue is null or A.dtValue < '2001-01-01' then O.dtStart else A.dtValue end) between '@dtStart' and '@dtEnd'
ORDER BY ifnull(E.iExtraType, 0), A.iExtraId
