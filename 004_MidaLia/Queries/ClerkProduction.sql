
/* 0 */
SELECT 0 as Res0_1Add, R.iItemId, R.iOrderId, O.iLineType, R.iLineId, ifnull(R.iLineStatus, 0) as iLineStatus, 0 as iPrevLineId, case when @bAllResLinesToMainClerk = 1 or ifnull(R.iUpdateBy, 0) = 0 then O.iClerkId else R.iUpdateBy end as iClerkId, ifnull(U.sFullName, '') as sFullName,
ifnull(O.iAgentId, 0) as iAgentId, O.dtCreated, R.dtStart, datediff(d, R.dtStart, R.dtEnd) + 1 as iNights, R.iSubItemId, R.iRoomId, ifnull(S.sName, '') as sName, ifnull(T.sRoomName, '') as sRoomName, '' as sDesc, 1 as iQty,
ifnull(R.bCoupon, 0) as bCoupon, ifnull(R.cPrice, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) as cPrice, ifnull(R.cPrice, 0) as cPrice_AsIs, ifnull(R.cDiscount, 0) as cLineDiscount, ifnull(O.cDiscount, 0) as O_cDiscount,
O.iCurrency, (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) as cExchangeRate, ifnull(O.iOTH_HU, 0) as iOTH_HU, 0 as iFollowUp, ifnull(C.sFullName, '') as sClientName
FROM Reservations R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join SubItems S on S.iItemId = R.iItemId and S.iSubItemId = R.iSubItemId
left join TblSIRoomsNames T on T.iItemId = R.iItemId and T.iSubItemId = R.iSubItemId and T.iRoomId = R.iRoomId
left join Users U on U.iItemId = O.iItemId and U.iUserId = case when @bAllResLinesToMainClerk = 1 or ifnull(R.iUpdateBy, 0) = 0 then O.iClerkId else R.iUpdateBy end
left join Clients C on C.iItemId = ifnull(O.iParentItemId, O.iItemId) and C.iClientId = O.iClientId
WHERE (O.iItemId = @iItemId or O.iItemId = @iCallCntr_ItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and (@iClerkId = 0 or case when @bAllResLinesToMainClerk = 1 or ifnull(R.iUpdateBy, 0) = 0 then O.iClerkId else R.iUpdateBy end = @iClerkId)
and '@dtStart' <= O.dtCreated AND O.dtCreated < date('@dtEnd', '+1 day')
UNION ALL
SELECT 1 as Res0_1Add, R.iItemId, R.iOrderId, O.iLineType, R.iLineId, ifnull(R.iLineStatus, 0) as iLineStatus, ifnull(R.iPrevLineId, 0) as iPrevLineId, ifnull(nullif(R.iCreatedBy, 0), O.iClerkId) as iClerkId, ifnull(U.sFullName, '') as sFullName,
ifnull(O.iAgentId, 0) as iAgentId, R.dtCreated, O.dtStart, 1 as iNights, ifnull(R.iSubItemId, 0), ifnull(R.iRoomId, 0), '' as sName, '' as sRoomName, ifnull(R.sAdds, '') as sDesc, ifnull(R.iQty, 1) as iQty,
ifnull(R.bCoupon, 0) as bCoupon, ifnull(R.cAdds, 0) * (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) as cPrice, ifnull(R.cAdds, 0) as cPrice_AsIs, ifnull(R.cDiscount, 0) as cLineDiscount, ifnull(O.cDiscount, 0) as O_cDiscount,
O.iCurrency, (case when O.iCurrency = @iCountryCurrency then 1 when O.iCurrency = 1 then @cExchangeRate_1 when O.iCurrency = 2 then @cExchangeRate_2 else 1 end) as cExchangeRate, ifnull(O.iOTH_HU, 0) as iOTH_HU, 0 as iFollowUp, ifnull(C.sFullName, '') as sClientName
FROM Adds R inner join Orders O on O.iItemId = R.iItemId and O.iOrderId = R.iOrderId and O.iLineType = R.iLineType
left join Users U on U.iItemId = O.iItemId and U.iUserId = ifnull(nullif(R.iCreatedBy, 0), O.iClerkId)
left join Clients C on C.iItemId = ifnull(O.iParentItemId, O.iItemId) and C.iClientId = O.iClientId
WHERE (O.iItemId = @iItemId or O.iItemId = @iCallCntr_ItemId or (@bHeadOffice = 1 and O.iItemId in (select I.iItemId from Items I where I.iParentItemId = @iItemId))) and O.iOrderId > 0 and (@iClerkId = 0 or ifnull(nullif(R.iCreatedBy, 0), O.iClerkId) = @iClerkId)
and '@dtStart' <= R.dtCreated AND R.dtCreated < date('@dtEnd', '+1 day')
