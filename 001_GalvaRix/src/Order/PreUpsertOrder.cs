/*
 * Validates an order upsert request before it is saved. It returns the first failure as an
 * UpsertOrderResponse with Ok false and an error code, or Ok true when every check passes. Begin
 * runs inline room and extra checks, then calls Packages, MandatoryFields, ValidClient,
 * MoreValidation and ValidCoupons in a fixed order, stopping at the first response that is not Ok.
 * Request and Model must be set before Begin is called. QuickRooms is a lazily built lookup of
 * allowed room ids per sub-item; MoreValidation receives this instance as Pre, so it can use the
 * same cache.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EzApi.Iface;
using RalteRia.Data;
using RalteRia.Data.Request;
using RalteRia.Data.Response;
using RalteRia.Data.Types;

namespace GalvaRix.Order
{
    public class PreUpsertOrder
    {
        public UpsertOrderRequest Request { get; set; }
        public IPreUpsertModel Model { get; set; }

        /// <summary>
        /// Backing cache for QuickRooms; null until the first read, then filled once from
        /// Model.RoomNames and reused for the rest of this instance's life.
        /// </summary>
        private Dictionary<int, Dictionary<Int16, Int16>> _QuickRooms;


        /// <summary>
        /// Runs the checks in order and returns at the first failure. It can also change Request:
        /// an existing order whose LineType differs from PrevLineType gets OrderId reset to 0, and
        /// all later checks see that value.
        /// </summary>
        public UpsertOrderResponse Begin()
        {

            // An order with no rooms is rejected outright in QuickReservation and Reservation
            // modes; in other modes it falls through to the extras-only check below.
            if (Request.Order.Rooms == null || Request.Order.Rooms.Count == 0)
            {
                if (Request.Order.ReservationMode == (short)eReservationMode_t.QuickReservation || Request.Order.ReservationMode == (short)eReservationMode_t.Reservation)
                {
                    return new UpsertOrderResponse { Ok = false, Message = Model.Translate(1981, Request.Lang), Error = (Int32)UpsertOrderErrorTypes.PleaseSelectRoomType };
                }
            }


            if (Request.Order.Rooms != null && Request.Order.Rooms.Count > 0)
            {
                // Room entries are cross-checked against QuickRooms only outside Reservation mode;
                // in Reservation mode rooms pass without these checks.
                if (Request.Order.ReservationMode != (short)eReservationMode_t.Reservation)
                {
                    foreach (var room in Request.Order.Rooms)
                    {
                        if (room.SubItemId == 0)
                        {
                            return new UpsertOrderResponse
                            {
                                Ok = false,
                                Message = Model.Translate(69, Request.Lang),
                                Error = (Int32)UpsertOrderErrorTypes.MissingFields
                            };
                        }


                        // A RoomId of 0 means no specific room, so only a non-zero RoomId must
                        // belong to the room's SubItemId. Example: with QuickRooms {5:{101,102}},
                        // room (5,101) passes, while (5,201) and (7,101) fail with
                        // RoomTypesNotMatch, using the enum name as the message rather than a
                        // translated text.
                        if (room.RoomId != 0)
                        {
                            if (!QuickRooms.ContainsKey(room.SubItemId))
                            {
                                return new UpsertOrderResponse
                                {
                                    Ok = false,
                                    Message = UpsertOrderErrorTypes.RoomTypesNotMatch.ToString(),
                                    Error = (Int32)UpsertOrderErrorTypes.RoomTypesNotMatch
                                };
                            }
                            if (!QuickRooms[room.SubItemId].ContainsKey(room.RoomId))
                            {
                                return new UpsertOrderResponse
                                {
                                    Ok = false,
                                    Message = UpsertOrderErrorTypes.RoomTypesNotMatch.ToString(),
                                    Error = (Int32)UpsertOrderErrorTypes.RoomTypesNotMatch
                                };
                            }
                        }
                    }
                }
            }
            else
            {
                // Reached only when there are no rooms: such an order must carry at least one
                // extra, and every extra needs a non-zero ExtraId.
                if (Request.Order.Extras == null || Request.Order.Extras.Count == 0)
                {
                    return new UpsertOrderResponse { Ok = false, Message = Model.Translate(69, Request.Lang), Error = (int)UpsertOrderErrorTypes.MissingFields };
                }
                else
                {
                    foreach (var extra in Request.Order.Extras)
                    {
                        if (extra.ExtraId == 0)
                        {
                            return new UpsertOrderResponse { Ok = false, Message = Model.Translate(69, Request.Lang), Error = (int)UpsertOrderErrorTypes.MissingFields };
                        }
                    }
                }
            }



            UpsertOrderResponse response = new Packages { Request = Request, Model = Model }.Check();
            if (!response.Ok)
            {
                return response;
            }


            response = new MandatoryFields { Request = Request, Model = Model }.Check();
            if (!response.Ok)
            {
                return response;
            }


            #region Check Guest ID

            // Only a guest id of exactly 0 triggers ValidClient; a null or non-zero OTH_HU skips
            // it. ValidClient is created without Request or Model.
            if (Request.Order.OTH_HU.HasValue)
            {
                if (Request.Order.OTH_HU.Value == 0)
                {
                    response = new ValidClient().Check();
                    if (!response.Ok)
                    {
                        return response;
                    }
                }
            }

            #endregion
            #region Check prev type


            // An existing order (OrderId > 0) must state its previous line type. If the line type
            // changed, OrderId becomes 0, so the request is handled as a new order; this also
            // turns off the OrderId > 0 branch in the exchange-rate checks below.
            if (Request.Order.OrderId > 0)
            {
                if (!Request.Order.PrevLineType.HasValue)
                {
                    return new UpsertOrderResponse()
                    {
                        Ok = false,
                        Error = (int)UpsertOrderErrorTypes.MissingPrevLineType
                    };
                }
                else
                {
                    if (Request.Order.LineType != Request.Order.PrevLineType.Value)
                    {
                        Request.Order.OrderId = 0;
                        // we start a new order and not a modify one
                    }
                }
            }
            #endregion



            #region More Validation
            // Gets this instance as Pre, so it can read QuickRooms and sees the possibly reset
            // OrderId.
            response = new MoreValidation { Request = Request, Model = Model, Pre = this }.Check();
            if (!response.Ok)
            {
                return response;
            }
            #endregion



            #region Exchange Rate

            // Extra currencies are checked only when no exchange rate is supplied and the order's
            // currency is set and differs from Model.CountryCurrency.
            if (!Request.Order.ExchangeRate.HasValue)
            {
                if (Request.Order.Currency.HasValue)
                {
                    if (Request.Order.Currency.Value != Model.CountryCurrency)
                    {
                        // For an existing order without a rooming list, any room extra with a real
                        // ExtraId and a non-zero price must be in the country currency. The first
                        // one that is not fails with RoomingList_Only_CountryCurrency_Extras.
                        if (Request.Order.OrderId > 0 && !Model.HasRomingList && Request.Order.Rooms != null)
                        {
                            #region RommingList Extras


                            foreach (var room in Request.Order.Rooms)
                            {
                                if (room.Extras != null)
                                {
                                    foreach (var extra in room.Extras)
                                    {
                                        if (extra.ExtraId > 0)
                                        {
                                            if (extra.Price != Decimal.Zero)
                                            {
                                                if (extra.Currency != Model.CountryCurrency)
                                                {
                                                    #region Convert EXTRA to Exchanage rate


                                                    return new UpsertOrderResponse()
                                                    {
                                                        Ok = false,
                                                        Error = (int)UpsertOrderErrorTypes.RoomingList_Only_CountryCurrency_Extras,
                                                        Message = Model.Translate(84, Request.Lang)
                                                    };

                                                    #endregion
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            #endregion
                        }


                        #region Extras
                        // Order-level extras with a positive price must match the order currency;
                        // zero or negative prices are not checked. Example: for an order in USD,
                        // an extra priced 20 in USD passes and one priced 20 in EUR fails.
                        if (Request.Order.Extras != null)
                        {
                            foreach (var extra in Request.Order.Extras)
                            {
                                if (extra.Price > Decimal.Zero)
                                {
                                    if (Request.Order.Currency.HasValue)
                                    {
                                        if (extra.Currency == Request.Order.Currency.Value)
                                        {
                                            continue;
                                        }
                                    }
                                    #region Convert EXTRA to Exchanage rate


                                    return new UpsertOrderResponse()
                                    {
                                        Ok = false,
                                        Error = (int)UpsertOrderErrorTypes.RoomingList_Only_CountryCurrency_Extras,
                                                    Message = Model.Translate(84, Request.Lang)
                                    };

                                    #endregion
                                }
                            }
                        }
                        #endregion
                    }
                }
            }
            #endregion



            #region Coupon
            // Coupons are validated last, after all structural and currency checks.
            response = new ValidCoupons { Request = Request, Model = Model }.Check();
            if (!response.Ok)
            {
                return response;
            }
            #endregion

            return new UpsertOrderResponse { Ok = true };
        }






        /// <summary>
        /// Maps each iSubItemId in the first table of Model.RoomNames to the set of its iRoomId
        /// values, with key and value holding the same id. Example: rows (5,101), (5,102), (7,201)
        /// give {5:{101,102}, 7:{201}}. Duplicate rows overwrite the same entry, and a room id
        /// outside the Int16 range makes Convert.ToInt16 throw.
        /// </summary>
        public Dictionary<int, Dictionary<short, Int16>> QuickRooms
        {
            get
            {
                if (_QuickRooms == null)
                {
                    _QuickRooms = new Dictionary<int, Dictionary<Int16, Int16>>();
                    foreach (DataRow row in Model.RoomNames.Tables[0].Rows)
                    {
                        int iSubItemId = Convert.ToInt32(row["iSubItemId"]);
                        Int16 iRoomId = Convert.ToInt16(row["iRoomId"]);

                        if (!_QuickRooms.ContainsKey(iSubItemId))
                        {
                            _QuickRooms[iSubItemId] = new Dictionary<Int16, Int16>();
                        }
                        _QuickRooms[iSubItemId][iRoomId] = iRoomId;
                    }
                }
                return _QuickRooms;
            }
        }
    }
}
