/*
 * Validates an order create-or-update request against the stored order data and the item's
 * configuration before it is saved. It returns the first rule the request breaks as a failed
 * UpsertOrderResponse with an error code and a translated message, or Ok when every check passes.
 * Check runs its checks in a fixed sequence: rooming-list rooms, changed rooms, stay periods,
 * package periods, mandatory coupons, agent discount limits, dynamic inventory, meal seats and
 * meal quantities. Several checks are skipped once Request.Approved reports that the caller has
 * already accepted that error code, so a warning can be confirmed and the request sent again. The
 * three properties must be set before Check is called; HasQty and HasSeats recurse through nested
 * extras, and MealSeatsAllocated checks the order's seat choice for one meal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EzApi.Iface;
using RalteRia.Data.Entity;
using RalteRia.Data.Request;
using RalteRia.Data.Response;
using RalteRia.Data.Types;
using EldeTro;
using RalteRia.Data;
using eBoardBase_t = RalteRia.Data.Types.eBoardBase_t;

namespace GalvaRix.Order
{
    /// <summary>
    /// Has no constructor logic, so a caller fills all three properties first and then calls Check;
    /// nothing is cached between calls.
    /// </summary>
    public class MoreValidation
    {
        /// <summary>
        /// The incoming order. Its dates are strings in dd/MM/yyyy form and are parsed with
        /// ParseExact throughout, so any other format throws a FormatException instead of producing
        /// a failed response.
        /// </summary>
        public UpsertOrderRequest Request { get; set; }
        /// <summary>
        /// Supplies what the request is compared with: the stored order, rooms, extras, packages,
        /// inventory, seat settings, item parameters and translations.
        /// </summary>
        public IPreUpsertModel Model { get; set; }
        /// <summary>
        /// Read only by the rooming-list check, through QuickRooms keyed by sub-item id.
        /// </summary>
        public PreUpsertOrder Pre { get; set; }

        /// <summary>
        /// Returns at the first failing rule, so a request with several problems reports only the
        /// earliest one in the sequence below. A caller sees later errors only after resending with
        /// the earlier one fixed or approved.
        /// </summary>
        public UpsertOrderResponse Check()
        {
            #region Roming list - one room

            // The item parameter arrives as a string and is compared with true.ToString(), which
            // is "True". The check therefore applies only when the stored value is exactly that
            // text.
            string It = Model.GetItemParam(Request.Order.ItemId, "bPropertyManagement");
            if (It == true.ToString())
                if ((Request.Order.ReservationMode != eReservationMode_t.Guided) && !Request.Approved(ValidError_t.Roming))
                {
                    // Each room still without a concrete room id must have its sub-item listed in
                    // QuickRooms.
                    foreach (var or in Request.Order.Rooms)
                        if (or.RoomId == 0)
                        {
                            if (!Pre.QuickRooms.ContainsKey(or.SubItemId))
                                return new UpsertOrderResponse
                                                   {
                                                       Ok = false,
                                                       Error = ValidError_t.Roming,
                                                       Message = string.Format("{0}\n{1}", Model.Translate("pairToNoneRoomId", Request.Lang), Model.Translate("BEZbrain.Roming_list_Validate", Request.Lang))
                                                   };
                            // The sub-item's QuickRooms entry must hold exactly one element; a
                            // count of zero or of two gives the same error as a missing key.
                            if (Pre.QuickRooms[or.SubItemId].Count != 1)
                                return new UpsertOrderResponse
                                                   {
                                                       Ok = false,
                                                       Error = ValidError_t.Roming,
                                                       Message = string.Format("{0}\n{1}", Model.Translate("pairToNoneRoomId", Request.Lang), Model.Translate("BEZbrain.Roming_list_Validate", Request.Lang))
                                                   };
                        }
                }

            #endregion

            #region Changed rooms

            // Applies only to an existing order without a rooming list. The next line narrows it
            // further to requests whose price equals the stored price, so a change that alters the
            // price passes this region.
            if (Request.Order.OrderId > 0 && !Model.HasRomingList)
            {
                if (Model.Order.Price == Request.Order.Price)
                    if (!Request.Approved(ValidError_t.ChangedRooms))
                    {
                        // Rooms may change only if both the room count and the total nights match
                        // the stored order; here the count is compared with Model.Rooms.
                        if (Request.Order.Rooms.Count != Model.Rooms.Count)
                            return new UpsertOrderResponse
                                              {
                                                  Ok = false,
                                                  Error = ValidError_t.ChangedRooms,
                                                  Message = string.Format("{0}", Model.Translate("ChangedRooms", Request.Lang))
                                              };
                        // Nights are summed over all rooms, so moving nights between rooms passes.
                        // For example, stored rooms of 2 and 3 nights total 5, and a request with
                        // 4 and 1 nights also totals 5 and is accepted, while 3 and 3 gives 6 and
                        // fails. The parsed dates carry no time, so each difference is a whole
                        // number of days.
                        var rCount = 0;
                        foreach (var or in Request.Order.Rooms)
                            rCount += Convert.ToInt32((DateTime.ParseExact(or.Checkout, "dd/MM/yyyy", CultureInfo.InvariantCulture) -
                                       DateTime.ParseExact(or.Checkin, "dd/MM/yyyy", CultureInfo.InvariantCulture)).TotalDays);
                        var rCount2 = 0;
                        // The stored side is summed from Model.RoomList, while the room count
                        // above came from Model.Rooms.
                        foreach (var or in Model.RoomList)
                            rCount2 += Convert.ToInt32((DateTime.ParseExact(or.Checkout, "dd/MM/yyyy", CultureInfo.InvariantCulture) -
                                       DateTime.ParseExact(or.Checkin, "dd/MM/yyyy", CultureInfo.InvariantCulture)).TotalDays);
                        if (rCount != rCount2)
                            return new UpsertOrderResponse
                                              {
                                                  Ok = false,
                                                  Error = ValidError_t.ChangedRooms,
                                                  Message = string.Format("{0}", Model.Translate("ChangedRooms", Request.Lang))
                                              };

                    }
            }

            #endregion

            #region Stay period

            // In Roming mode every room must check out strictly after it checks in; a same-day or
            // reversed range fails, and this check cannot be approved away.
            if (Request.Order.ReservationMode == eReservationMode_t.Roming)
                foreach (var subr in Request.Order.Rooms)
                    if (DateTime.ParseExact(subr.Checkout, "dd/MM/yyyy", CultureInfo.InvariantCulture) <= DateTime.ParseExact(subr.Checkin, "dd/MM/yyyy", CultureInfo.InvariantCulture))
                        return new UpsertOrderResponse
                                           {
                                               Ok = false,
                                               Error = ValidError_t.StayPeriod,
                                               Message = Model.Translate("BEZbrain.Order_Validate_InvalidPeriod", Request.Lang)
                                           };

            if (Request.Order.ReservationMode != eReservationMode_t.NonSpecificRoom)
            {
                // In Guided mode only the first room's dates are checked, so Rooms must hold at
                // least one entry.
                if (Request.Order.ReservationMode == eReservationMode_t.Guided)
                {
                    var checkin = DateTime.ParseExact(Request.Order.Rooms[0].Checkin, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    // .Days counts whole days, so equal dates give zero. A checkout before the
                    // checkin gives a negative number and is not caught here.
                    if ((DateTime.ParseExact(Request.Order.Rooms[0].Checkout, "dd/MM/yyyy", CultureInfo.InvariantCulture) - checkin).Days == 0)
                        return new UpsertOrderResponse
                        {
                            Ok = false,
                            Error = ValidError_t.ZeroStayPeriod,
                            Message = Model.Translate("BEZbrain.Order_Validate_ZeroStayPeriod", Request.Lang)
                        };
                }
                else
                {
                    // In every remaining mode except NonSpecificRoom, only rooms that have a
                    // sub-item but still no room id are rejected for zero nights. Rooms that
                    // already have a room id may have equal dates.
                    foreach (var subr in Request.Order.Rooms)
                        if (subr.SubItemId != 0)
                        {
                            var checkin = DateTime.ParseExact(subr.Checkin, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                            if ((DateTime.ParseExact(subr.Checkout, "dd/MM/yyyy", CultureInfo.InvariantCulture) - checkin).Days == 0
                                && subr.RoomId == 0)
                                return new UpsertOrderResponse
                                {
                                    Ok = false,
                                    Error = ValidError_t.ZeroStayPeriod,
                                    Message = Model.Translate("BEZbrain.Order_Validate_ZeroStayPeriod", Request.Lang)
                                };
                        }
                }
            }

            #endregion

            #region package period while stays period

            // N is the whole order's length in days; the package check below runs only for a
            // positive length in Roming mode.
            var N = (DateTime.ParseExact(Request.Order.Checkout, "dd/MM/yyyy", CultureInfo.InvariantCulture) -
                     DateTime.ParseExact(Request.Order.Checkin, "dd/MM/yyyy", CultureInfo.InvariantCulture)).TotalDays;

            if (N > 0 && Request.Order.ReservationMode == eReservationMode_t.Roming)
                if (!Request.Approved(ValidError_t.WrongPackageStayPeriod))
                    foreach (var or in Request.Order.Rooms)
                        if (or.PackageId > 0)
                        {
                            // Each packaged room must find its package in Model.PackageRooms and,
                            // within that package, its own sub-item; otherwise the period is
                            // reported as changed. For example, a room with PackageId 7 and
                            // SubItemId 12 passes only if PackageRooms[7] contains key 12.
                            if (!Model.PackageRooms.ContainsKey(or.PackageId) ||
                                !Model.PackageRooms[or.PackageId].ContainsKey(or.SubItemId))
                                return new UpsertOrderResponse
                                {
                                    Ok = false,
                                    Error = ValidError_t.WrongPackageStayPeriod,
                                    Message = Model.Translate("BEZbrain.Order_Validate_ChangedPeriod", Request.Lang)
                                };
                        }

            #endregion

            #region Rooming only - Validade rooming list and coupon

            // Coupon checks run per room only in Roming mode, while the order-level extras further
            // down are checked in every mode. None of these checks can be approved away.
            if (Request.Order.ReservationMode == eReservationMode_t.Roming)
                foreach (var or in Request.Order.Rooms)
                {
                    if (or.SubItemId > 0 && or.Coupons != null)
                    {
                        foreach (var orc in or.Coupons)
                            if (orc.CouponId == 0 && or.PackageId > 0)
                            {
                                // A coupon slot with CouponId 0 on a packaged room is accepted
                                // only when the room's first extra is marked PackageWithRoom; a
                                // room with no extras at all fails.
                                if (or.Extras == null || or.Extras.Count == 0 || !or.Extras[0].PackageWithRoom)
                                    return new UpsertOrderResponse
                                    {
                                        Ok = false,
                                        Error = ValidError_t.CouponIsMandatory,
                                        Message = string.Format(" * {0} - {1}", Model.Translate("mandatory", Request.Lang), Model.Translate("CouponType", Request.Lang))
                                    };

                            }
                    }

                    // Any room extra that requires a coupon must carry a nonzero CouponId.
                    if (or.Extras != null)
                        foreach (var extra in or.Extras)
                            if (extra.ExtraId > 0 && extra.HasCoupon && extra.CouponId == 0)
                                return new UpsertOrderResponse
                                {
                                    Ok = false,
                                    Error = ValidError_t.CouponIsMandatory,
                                    Message = string.Format(" * {0} - {1}", Model.Translate("mandatory", Request.Lang), Model.Translate("CouponType", Request.Lang))
                                };

                }

            if (Request.Order.Extras != null)
                foreach (var extra in Request.Order.Extras)
                    if (extra.ExtraId > 0 && extra.HasCoupon && extra.CouponId == 0)
                        return new UpsertOrderResponse
                        {
                            Ok = false,
                            Error = ValidError_t.CouponIsMandatory,
                            Message = string.Format(" * {0} - {1}", Model.Translate("mandatory", Request.Lang), Model.Translate("CouponType", Request.Lang))
                        };

            #endregion

            // Discount limits apply only to these two agent permission levels; every other level
            // skips the whole region.
            if ((Request.Permission == ePermissionLevel.AgentNet || Request.Permission == ePermissionLevel.AgentNorec))
            {
                #region Validate discount

                // A null discount counts as zero. A new order (OrderId 0), or a stored order
                // without a discount, is compared against zero.
                var discount = (Request.Order.Discount == null) ? decimal.Zero : Request.Order.Discount.Value;
                var orderDiscount = (Request.Order.OrderId == 0 || Model.Order == null || Model.Order.Discount == null) ? decimal.Zero : Model.Order.Discount.Value;
                // Only an increase counts as a change. Stored 5 and requested 10 marks the
                // discount as changed; stored 5 and requested 3 clears the flag, so lowering a
                // discount is never blocked by the order-level test.
                var discountChanged = Math.Abs(discount - orderDiscount) > decimal.Zero;
                if (discountChanged && discount < orderDiscount)
                    discountChanged = false;
                var maxDiscount = new decimal();
                // The limit is read from an item parameter whose name ends with the permission
                // enum's name, so each agent level has its own limit. When that parameter is
                // missing or empty, none of the discount checks below run.
                var conf = Model.GetItemParam(Request.Order.ItemId, string.Format("Max_Discount_{0}", Request.Permission));
                if (!string.IsNullOrEmpty(conf))
                {
                    // Convert.ToDecimal parses with the current culture and throws on text that is
                    // not a number.
                    maxDiscount = Convert.ToDecimal(conf);
                    // The order-wide discount is rejected only if it was raised above the limit.
                    // When the discount is nonzero, the message gets a second line about saving
                    // without a discount.
                    if (discountChanged && discount > maxDiscount)
                        return new UpsertOrderResponse
                        {
                            Ok = false,
                            Error = ValidError_t.MaxDiscount,
                            Message = discount == 0 ? Model.Translate("MaxDiscount", Request.Lang) : string.Format("{0}\n{1}", Model.Translate("MaxDiscount", Request.Lang), Model.Translate("ifYouWantToSaveThePriceWithoutDiscount", Request.Lang))
                        };

                    // This first pass runs only for an existing order that has stored rooms.
                    // Request rooms are matched to Model.RoomList by position, not by id.
                    if (Model.Order != null && Model.RoomList.Count > 0)
                    {
                        for (var r = 0; r < Request.Order.Rooms.Count; r++)
                        {
                            var or = Request.Order.Rooms[r];
                            var roomDiscount = new decimal();
                            // If RoomList has no entry at index r, the exception is swallowed and
                            // the stored discount stays zero. A coupon-free room whose discount is
                            // above 0.1 is then recalculated.
                            try { roomDiscount = Model.RoomList[r].Discount; }
                            catch { }
                            // A room is recalculated when the order discount was raised, or when
                            // it has no coupons and its own discount differs from the stored one
                            // by more than 0.1.
                            if (discountChanged || ((or.Coupons == null || or.Coupons.Count == 0) && (Math.Abs(or.Discount - roomDiscount) > Convert.ToDecimal(.1))))
                            {
                                // The effective room discount applies the order discount to Price
                                // and measures the result against UnitPrice. With UnitPrice 100,
                                // Price 90 and order discount 10, roomPrice is 81 and roomDisc is
                                // 19, which fails a limit of 15. Rooms with coupons count as zero.
                                var roomPrice = or.Price - ((or.Price * discount) / 100);
                                var roomDisc = (or.Coupons != null && or.Coupons.Count > 0) ? decimal.Zero : (100 * (or.UnitPrice - roomPrice)) / or.UnitPrice;
                                if (roomDisc > maxDiscount)
                                    return new UpsertOrderResponse
                                    {
                                        Ok = false,
                                        Error = ValidError_t.MaxDiscount,
                                        Message = discount == 0 ? Model.Translate("MaxDiscount", Request.Lang) : string.Format("{0}\n{1}", Model.Translate("MaxDiscount", Request.Lang), Model.Translate("ifYouWantToSaveThePriceWithoutDiscount", Request.Lang))
                                    };

                            }
                            // Room extras are matched to the stored room's extras by index; a
                            // missing stored entry again leaves the comparison value at zero.
                            if (or.Extras != null && Model.Order != null && Model.Extras != null)
                            {
                                for (var i = 0; i < or.Extras.Count; i++)
                                {
                                    var extra = or.Extras[i];
                                    if (extra.ExtraId != 0)
                                    {
                                        roomDiscount = new decimal();
                                        try { roomDiscount = Model.RoomList[r].Extras[i].Discount; }
                                        catch { }
                                        if (discountChanged || (!extra.HasCoupon && Math.Abs(roomDiscount - extra.Discount) > Convert.ToDecimal(.1)))
                                        {
                                            var extPrice = extra.Price - ((extra.Price * discount) / 100);
                                            // The base is UnitPrice times Qty. When that base is
                                            // zero, or the extra has a coupon, the discount counts
                                            // as zero and no division happens. For example,
                                            // UnitPrice 20, Qty 3, Price 54 and order discount 0
                                            // give extPrice 54 and extDisc 10.
                                            var extDisc = (extra.HasCoupon || (extra.UnitPrice * extra.Qty) == 0) ? decimal.Zero : (100 * ((extra.UnitPrice * extra.Qty) - extPrice)) / (extra.UnitPrice * extra.Qty);
                                            if (extDisc > maxDiscount)
                                                return new UpsertOrderResponse
                                                {
                                                    Ok = false,
                                                    Error = ValidError_t.MaxDiscount,
                                                    Message = discount == 0 ? Model.Translate("MaxDiscount", Request.Lang) : string.Format("{0}\n{1}", Model.Translate("MaxDiscount", Request.Lang), Model.Translate("ifYouWantToSaveThePriceWithoutDiscount", Request.Lang))
                                                };
                                        }

                                    }
                                }
                            }
                        }
                    }
                    // This second pass covers all request rooms, whether or not a stored order
                    // exists. Room discounts are again matched by position, so when RoomList has
                    // no matching entry the stored discount reads as zero.
                    if (Request.Order.Rooms != null)
                        for (var r = 0; r < Request.Order.Rooms.Count; r++)
                        {
                            var or = Request.Order.Rooms[r];
                            var roomDiscount = new decimal();
                            try { roomDiscount = Model.RoomList[r].Discount; }
                            catch { }
                            if (discountChanged || ((or.Coupons == null || or.Coupons.Count == 0) && (Math.Abs(or.Discount - roomDiscount) > Convert.ToDecimal(.1))))
                            {
                                var roomPrice = or.Price - ((or.Price * discount) / 100);
                                var roomDisc = (or.Coupons != null && or.Coupons.Count > 0) ? decimal.Zero : (100 * (or.UnitPrice - roomPrice)) / or.UnitPrice;
                                if (roomDisc > maxDiscount)
                                    return new UpsertOrderResponse
                                    {
                                        Ok = false,
                                        Error = ValidError_t.MaxDiscount,
                                        Message = discount == 0 ? Model.Translate("MaxDiscount", Request.Lang) : string.Format("{0}\n{1}", Model.Translate("MaxDiscount", Request.Lang), Model.Translate("ifYouWantToSaveThePriceWithoutDiscount", Request.Lang))
                                    };

                            }
                            if (or.Extras != null)
                                for (var i = 0; i < or.Extras.Count; i++)
                                {
                                    var extra = or.Extras[i];
                                    if (extra.ExtraId > 0)
                                        if (discountChanged || (!extra.HasCoupon && Model.Extras.ContainsKey(extra.LineId) && Math.Abs(Model.Extras[extra.LineId].Discount - extra.Discount) > Convert.ToDecimal(.1)))
                                        {
                                            var extPrice = extra.Price - ((extra.Price * discount) / 100);
                                            var extDisc = (extra.HasCoupon || (extra.UnitPrice * extra.Qty) == 0) ? decimal.Zero : (100 * ((extra.UnitPrice * extra.Qty) - extPrice)) / (extra.UnitPrice * extra.Qty);
                                            if (extDisc > maxDiscount)
                                                return new UpsertOrderResponse
                                                {
                                                    Ok = false,
                                                    Error = ValidError_t.MaxDiscount,
                                                    Message = discount == 0 ? Model.Translate("MaxDiscount", Request.Lang) : string.Format("{0}\n{1}", Model.Translate("MaxDiscount", Request.Lang), Model.Translate("ifYouWantToSaveThePriceWithoutDiscount", Request.Lang))
                                                };
                                        }
                                }
                        }
                    // Order-level extras are compared with the Model.Extras values by index, in
                    // the dictionary's enumeration order; an index past the stored list compares
                    // against zero. The whole pass is skipped when no extras are stored.
                    var extpr = Model.Extras == null ? null : Model.Extras.Values.ToList();
                    if (extpr != null && extpr.Count > 0 && Request.Order.Extras != null)
                        for (var i = 0; i < Request.Order.Extras.Count; i++)
                        {
                            var extra = Request.Order.Extras[i];
                            if (extra.ExtraId != 0)
                                if (discountChanged || (!extra.HasCoupon && Math.Abs((i < extpr.Count ? extpr[i].Discount : decimal.Zero) - extra.Discount) > Convert.ToDecimal(.1)))
                                {
                                    var extPrice = extra.Price - ((extra.Price * discount) / 100);
                                    var extDisc = (extra.HasCoupon || (extra.UnitPrice * extra.Qty) == 0) ? decimal.Zero : (100 * ((extra.UnitPrice * extra.Qty) - extPrice)) / (extra.UnitPrice * extra.Qty);
                                    if (extDisc > maxDiscount)
                                        return new UpsertOrderResponse
                                        {
                                            Ok = false,
                                            Error = ValidError_t.MaxDiscount,
                                            Message = discount == 0 ? Model.Translate("MaxDiscount", Request.Lang) : string.Format("{0}\n{1}", Model.Translate("MaxDiscount", Request.Lang), Model.Translate("ifYouWantToSaveThePriceWithoutDiscount", Request.Lang))
                                        };
                                }
                        }
                }
                #endregion
            }

            #region Validate SeatSettings-Inv (1)

            // Totals the requested head count per dynamic-inventory extra per day: extra id, then
            // the day number from CMisc.iDays_from_year_2000, then (Adults + Children) × Qty. For
            // example, 2 adults and 1 child with Qty 2 add 6 to that day.
            var invOrder = new Dictionary<short, Dictionary<int, int>>();
            if (Request.Order.Rooms != null)
                foreach (var room in Request.Order.Rooms)
                    if (room.Extras != null)
                        foreach (var extra in room.Extras)
                        {
                            // Each extra is looked up in the item's catalogue and counted only if
                            // it is flagged for dynamic inventory.
                            var re = new RedundantExtra(Model.Extra(Request.Order.ItemId, extra.ExtraId));
                            if (re.DynamicInventory)
                            {
                                if (!invOrder.ContainsKey(extra.ExtraId))
                                    invOrder[extra.ExtraId] = new Dictionary<int, int>();
                                var iDays = CMisc.iDays_from_year_2000(DateTime.ParseExact(extra.Date, "dd/MM/yyyy", CultureInfo.InvariantCulture));
                                var count = (extra.Adults + extra.Children) * extra.Qty;
                                if (invOrder[extra.ExtraId].ContainsKey(iDays))
                                    invOrder[extra.ExtraId][iDays] += count;
                                else
                                    invOrder[extra.ExtraId][iDays] = count;
                            }

                            // Nested extras are looked up and counted on their own id and date,
                            // and are counted even when their parent is not a dynamic-inventory
                            // extra.
                            if (extra.Extras != null)
                                foreach (var ext in extra.Extras)
                                {
                                    var resub = new RedundantExtra(Model.Extra(Request.Order.ItemId, ext.ExtraId));
                                    if (resub.DynamicInventory)
                                    {
                                        var iDays = CMisc.iDays_from_year_2000(DateTime.ParseExact(ext.Date, "dd/MM/yyyy", CultureInfo.InvariantCulture));
                                        var count = (ext.Adults + ext.Children) * ext.Qty;
                                        if (!invOrder.ContainsKey(ext.ExtraId))
                                            invOrder[ext.ExtraId] = new Dictionary<int, int>();
                                        if (invOrder[ext.ExtraId].ContainsKey(iDays))
                                            invOrder[ext.ExtraId][iDays] += count;
                                        else
                                            invOrder[ext.ExtraId][iDays] = count;
                                    }
                                }
                        }
            // Order-level extras and their nested extras are added into the same totals, so a room
            // extra and an order extra with the same id and day are summed.
            if (Request.Order.Extras != null)
                foreach (var extra in Request.Order.Extras)
                {
                    var re = new RedundantExtra(Model.Extra(Request.Order.ItemId, extra.ExtraId));
                    if (re.DynamicInventory)
                    {
                        if (!invOrder.ContainsKey(extra.ExtraId))
                            invOrder[extra.ExtraId] = new Dictionary<int, int>();
                        var iDays = CMisc.iDays_from_year_2000(DateTime.ParseExact(extra.Date, "dd/MM/yyyy", CultureInfo.InvariantCulture));
                        var count = (extra.Adults + extra.Children) * extra.Qty;
                        if (invOrder[extra.ExtraId].ContainsKey(iDays))
                            invOrder[extra.ExtraId][iDays] += count;
                        else
                            invOrder[extra.ExtraId][iDays] = count;
                    }

                    if (extra.Extras != null)
                        foreach (var ext in extra.Extras)
                        {
                            var resub = new RedundantExtra(Model.Extra(Request.Order.ItemId, ext.ExtraId));
                            if (resub.DynamicInventory)
                            {
                                var iDays = CMisc.iDays_from_year_2000(DateTime.ParseExact(ext.Date, "dd/MM/yyyy", CultureInfo.InvariantCulture));
                                var count = (ext.Adults + ext.Children) * ext.Qty;
                                if (!invOrder.ContainsKey(ext.ExtraId))
                                    invOrder[ext.ExtraId] = new Dictionary<int, int>();
                                if (invOrder[ext.ExtraId].ContainsKey(iDays))
                                    invOrder[ext.ExtraId][iDays] += count;
                                else
                                    invOrder[ext.ExtraId][iDays] = count;
                            }
                        }
                }
            // Keys are copied with ToList before the loops, and each extra-and-day pair is checked
            // against the remaining inventory.
            foreach (var key in invOrder.Keys.ToList())
                foreach (var iDays in invOrder[key].Keys.ToList())
                {
                    // A null inventory means the extra is not on sale that day. The message names
                    // the extra, and its hash code serves as the error code, so an approval
                    // matches only a message with that hash.
                    var inventory = Model.Inventory(key, iDays);

                    if (inventory == null)
                    {
                        var msg = string.Format("{0}, {1} - {2}", Model.Extra(Request.ItemId, (short)key).Desc, Model.Translate("DynamicInventory", Request.Lang), Model.Translate("noSaleOnthisDate", Request.Lang));
                        var err = msg.GetHashCode();
                        if (!Request.Approved(err))
                            return new UpsertOrderResponse
                            {
                                Ok = false,
                                Message = msg,
                                Error = err
                            };
                    }
                    //take into account quantities in current order if changed 
                    if (Model.Order != null)
                    {
                        // For an edited order, the stored order's quantities of the same extra on
                        // the same day are added to the available figure. The request is then
                        // measured against what remains plus what the order already holds. For
                        // example, with 4 left, a stored order holding 3 and a request for 6, the
                        // available figure becomes 7 and the request passes.
                        if (Model.Order.Rooms != null)
                            foreach (var room in Model.Order.Rooms)
                                if (room.Extras != null)
                                    foreach (var extra in room.Extras)
                                    {
                                        // The stored quantities of this extra are added only
                                        // for the date iDays.
                                        if (extra.ExtraId == key && CMisc.iDays_from_year_2000(DateTime.ParseExact(extra.Date, "dd/MM/yyyy", CultureInfo.InvariantCulture)) == iDays)
                                            if (inventory != null)
                                            {
                                                var count = (extra.Adults + extra.Children) * extra.Qty;
                                                inventory = inventory == null ? (int?)null : inventory.Value + count;
                                            }
                                        if (extra.Extras != null)
                                            foreach (var ext in extra.Extras)
                                            {
                                                if (ext.ExtraId == key && CMisc.iDays_from_year_2000(DateTime.ParseExact(ext.Date, "dd/MM/yyyy", CultureInfo.InvariantCulture)) == iDays)
                                                    if (inventory != null)
                                                    {
                                                        var count = (ext.Adults + ext.Children) * ext.Qty;
                                                        inventory = inventory == null ? (int?)null : inventory.Value + count;
                                                    }
                                            }
                                    }
                        // Stored order-level extras and their nested extras are added back in the
                        // same way.
                        if (Model.Order.Extras != null)
                            foreach (var extra in Model.Order.Extras)
                            {
                                if (extra.ExtraId == key && CMisc.iDays_from_year_2000(DateTime.ParseExact(extra.Date, "dd/MM/yyyy", CultureInfo.InvariantCulture)) == iDays)
                                    if (inventory != null)
                                    {
                                        var count = (extra.Adults + extra.Children) * extra.Qty;
                                        inventory = inventory == null ? (int?)null : inventory.Value + count;
                                    }
                                if (extra.Extras != null)
                                    foreach (var ext in extra.Extras)
                                    {
                                        if (ext.ExtraId == key && CMisc.iDays_from_year_2000(DateTime.ParseExact(ext.Date, "dd/MM/yyyy", CultureInfo.InvariantCulture)) == iDays)
                                            if (inventory != null)
                                            {
                                                var count = (ext.Adults + ext.Children) * ext.Qty;
                                                inventory = inventory == null ? (int?)null : inventory.Value + count;
                                            }
                                    }
                            }
                    }
                    // An approved null inventory skips this comparison. The message reports the
                    // count returned by Model.Inventory, before the stored order's quantities were
                    // added back.
                    if (inventory.HasValue && invOrder[key][iDays] > inventory.Value)
                    {
                        var msg = string.Format("{0}, {1} - {2}: {3}", Model.Extra(Request.ItemId, (short)key).Desc,
                                                Model.Translate("DynamicInventory", Request.Lang),
                                                Model.Translate("Left for sale", Request.Lang), Model.Inventory(key, iDays).Value);
                        // As above, the error code is the message's hash, so approval is tied to
                        // this particular message text.
                        var err = msg.GetHashCode();
                        if (!Request.Approved(err))
                            return new UpsertOrderResponse
                            {
                                Ok = false,
                                Message = msg,
                                Error = err
                            };
                    }
                }
            #endregion

            #region Validate SeatSettings (2)

            // Meal seating is checked only for board bases that include the meal, and only where
            // that meal's seat settings list more than one seat. Any other board value skips all
            // three meal checks.
            if (Request.Order.ReservationMode != eReservationMode_t.NonSpecificRoom)
            {
                //For meals- only if one seat and more than one. In guided tour there is no item
                var seat = false;
                var seat2 = false;
                var seat3 = false;
                // BB checks breakfast; HB checks breakfast and dinner; FB checks breakfast, lunch
                // and dinner.
                switch (Request.Order.Board.Value)
                {
                    case (int)eBoardBase_t.BB:
                        seat = (Model.SeatSettings.ContainsKey((short)eExtraType_t.Breakfast) &&
                            Model.SeatSettings[(short)eExtraType_t.Breakfast].iSeats > 1);
                        break;
                    case (int)eBoardBase_t.HB:
                        seat = (Model.SeatSettings.ContainsKey((short)eExtraType_t.Breakfast) &&
                            Model.SeatSettings[(short)eExtraType_t.Breakfast].iSeats > 1);
                        seat3 = (Model.SeatSettings.ContainsKey((short)eExtraType_t.Dinner) &&
                            Model.SeatSettings[(short)eExtraType_t.Dinner].iSeats > 1);
                        break;
                    case (int)eBoardBase_t.FB:
                        seat = (Model.SeatSettings.ContainsKey((short)eExtraType_t.Breakfast) &&
                            Model.SeatSettings[(short)eExtraType_t.Breakfast].iSeats > 1);
                        seat2 = (Model.SeatSettings.ContainsKey((short)eExtraType_t.Lunch) &&
                            Model.SeatSettings[(short)eExtraType_t.Lunch].iSeats > 1);
                        seat3 = (Model.SeatSettings.ContainsKey((short)eExtraType_t.Dinner) &&
                            Model.SeatSettings[(short)eExtraType_t.Dinner].iSeats > 1);
                        break;
                }
                // Each meal that needs a seat is checked in turn, stopping at the first failure.
                if (seat)
                {
                    var ret = MealSeatsAllocated(eExtraType_t.Breakfast);
                    if (!ret.Ok) return ret;
                }
                if (seat2)
                {
                    var ret = MealSeatsAllocated(eExtraType_t.Lunch);
                    if (!ret.Ok) return ret;
                }
                if (seat3)
                {
                    var ret = MealSeatsAllocated(eExtraType_t.Dinner);
                    if (!ret.Ok) return ret;
                }

                // Room extras are checked only outside NonSpecificRoom mode. Each must have seats
                // for its seated meals, and its Meals or Timings list may not have more entries
                // than Qty.
                if (Request.Order.Rooms != null)
                    foreach (var room in Request.Order.Rooms)
                        if (room.Extras != null)
                            foreach (var subr in room.Extras)
                                if (subr.ExtraId > 0)
                                {
                                    var re = HasSeats(subr);
                                    if (!re.Ok) return re;
                                    // For example, Qty 2 with three Meals entries fails.
                                    if (subr.Meals != null && subr.Qty < subr.Meals.Count)
                                        return new UpsertOrderResponse
                                        {
                                            Ok = false,
                                            Error = ValidError_t.BEZbrain_Order_HasMealDateOutofRange,
                                            Message = Model.Translate("BEZbrain_Order_HasMealDateOutofRange", Request.Lang)
                                        };
                                    // Timings use their own error code but the same translation
                                    // key as meals.
                                    if (subr.Timings != null && subr.Qty < subr.Timings.Count)
                                        return new UpsertOrderResponse
                                        {
                                            Ok = false,
                                            Error = ValidError_t.BEZbrain_Order_HasTimingDateOutofRange,
                                            Message = Model.Translate("BEZbrain_Order_HasMealDateOutofRange", Request.Lang)
                                        };

                                }
            }
            // Order-level extras get the same seat and count checks in every mode, with their own
            // error codes.
            if (Request.Order.Extras != null)
                foreach (var ext in Request.Order.Extras)
                    if (ext.ExtraId > 0)
                    {
                        var re = HasSeats(ext);
                        if (!re.Ok) return re;
                        if (ext.Meals != null && ext.Qty < ext.Meals.Count)
                            return new UpsertOrderResponse
                            {
                                Ok = false,
                                Error = ValidError_t.BEZbrain_Order_Extra_HasMealDateOutofRange,
                                Message = Model.Translate("BEZbrain_Order_HasMealDateOutofRange", Request.Lang)
                            };
                        if (ext.Timings != null && ext.Qty < ext.Timings.Count)
                            return new UpsertOrderResponse
                            {
                                Ok = false,
                                Error = ValidError_t.BEZbrain_Order_Extra_HasTimingDateOutofRange,
                                Message = Model.Translate("BEZbrain_Order_HasMealDateOutofRange", Request.Lang)
                            };

                    }


            #endregion

            #region Validate Qty

            // Quantity checks follow the same split: room extras outside NonSpecificRoom mode, and
            // order extras always.
            if (Request.Order.ReservationMode != eReservationMode_t.NonSpecificRoom && Request.Order.Rooms != null)
                foreach (var room in Request.Order.Rooms)
                    if (room.Extras != null)
                        foreach (var extra in room.Extras)
                            if (extra.ExtraId > 0)
                            {
                                var re = HasQty(extra);
                                if (!re.Ok) return re;
                            }
            if (Request.Order.Extras != null)
                foreach (var extra in Request.Order.Extras)
                    if (extra.ExtraId > 0)
                    {
                        var re = HasQty(extra);
                        if (!re.Ok) return re;
                    }

            #endregion

            // Reached only when no check above returned a failure.
            return new UpsertOrderResponse
            {
                Ok = true
            };
        }

        /// <summary>
        /// Walks nested extras depth-first and returns the first failure. Only leaf extras, those
        /// whose Extras list is null, are checked themselves; an extra with an empty list counts as
        /// a parent with nothing to check.
        /// </summary>
        private UpsertOrderResponse HasQty(Extra Parent)
        {
            if (Parent.ExtraId > 0)
            {
                if (Parent.Extras != null)
                {
                    foreach (var subp in Parent.Extras)
                    {
                        var re = HasQty(subp);
                        if (!re.Ok) return re;
                    }
                }
                else
                {
                    // Users other than AgentNet who already approved this error skip the leaf
                    // check. AgentNet users are always checked, and their message has no Continue
                    // prompt.
                    if (Request.Permission != ePermissionLevel.AgentNet
                        && Request.Approved(ValidError_t.MealQtyDisabled))
                        return new UpsertOrderResponse { Ok = true };
                    // Model.Extra must find the extra for this item, since its Type is read
                    // directly.
                    var extType = (eExtraType_t)Model.Extra(Request.Order.ItemId, Parent.ExtraId).Type;
                    if (Parent.ExtraId > 0 && (extType == eExtraType_t.Breakfast
                                       || extType == eExtraType_t.Lunch
                                           || extType == eExtraType_t.Dinner
                                               || extType == eExtraType_t.OtherMeal))
                        if (Parent.Meals != null)
                        {
                            // Sums adults and children over all meal entries. With Qty 3 and meals
                            // of 1 and 1 adults, the sum is 2, which is below 3 and fails; the
                            // children sum is compared with the extra's Children count.
                            short a = 0, c = 0;
                            foreach (var om in Parent.Meals)
                            {
                                a += om.Adults;
                                c += om.Children;
                            }
                            if (a < Parent.Qty || c < Parent.Children)
                                return new UpsertOrderResponse
                                {
                                    Ok = false,
                                    Error = ValidError_t.MealQtyDisabled,
                                    Message = Request.Permission == ePermissionLevel.AgentNet
                                                  ? Model.Translate("BEZbrain.HasNot_Meal_Qty", Request.Lang)
                                                  : string.Format("{0}\n{1}?",
                                                                  Model.Translate("BEZbrain.HasNot_Meal_Qty",
                                                                                  Request.Lang),
                                                                  Model.Translate("Continue", Request.Lang))
                                };
                        }
                }
            }

            return new UpsertOrderResponse { Ok = true };
        }

        /// <summary>
        /// Uses the same recursion as HasQty, except that an extra with an empty Extras list is
        /// treated as a leaf and checked.
        /// </summary>
        private UpsertOrderResponse HasSeats(Extra Parent)
        {
            if (Parent.ExtraId > 0)
            {
                if (Parent.Extras != null && Parent.Extras.Count > 0)
                {
                    foreach (var subp in Parent.Extras)
                    {
                        var re = HasSeats(subp);
                        if (!re.Ok) return re;
                    }
                }
                else
                {
                    // Same approval shortcut as in HasQty, here for MealHasNotSeat.
                    if (Request.Permission != ePermissionLevel.AgentNet
                        && Request.Approved(ValidError_t.MealHasNotSeat))
                        return new UpsertOrderResponse { Ok = true };
                    if (Parent.ExtraId > 0)
                    {
                        var extType = (eExtraType_t)Model.Extra(Request.Order.ItemId, Parent.ExtraId).Type;
                        // Only breakfast, lunch and dinner are seated, not OtherMeal, and only
                        // when seat settings for that type list more than one seat. In that case
                        // every meal entry with at least one diner needs a nonzero Seat.
                        if ((extType == eExtraType_t.Breakfast
                                 || extType == eExtraType_t.Dinner
                                     || extType == eExtraType_t.Lunch)
                            && Model.SeatSettings.ContainsKey((short)extType)
                            && Model.SeatSettings[(short)extType].iSeats > 1
                            && Parent.Meals != null)
                            foreach (var om in Parent.Meals)
                                if (om.Adults > 0 || om.Children > 0)
                                    if (om.Seat == 0)
                                        return new UpsertOrderResponse
                                        {
                                            Ok = false,
                                            Error = ValidError_t.MealHasNotSeat,
                                            Message = Request.Permission == ePermissionLevel.AgentNet
                                                        ? Model.Translate("BEZbrain.HasNot_Meal_Seat", Request.Lang)
                                                        : string.Format("{0}\n{1}?",
                                                                        Model.Translate("BEZbrain.HasNot_Meal_Seat",
                                                                                        Request.Lang),
                                                                        Model.Translate("Continue", Request.Lang))
                                        };
                    }
                }
            }

            return new UpsertOrderResponse { Ok = true };
        }

        /// <summary>
        /// Checks that the order-level seat choice gives a seat for this meal; if the caller
        /// already approved MealSeatsAllocated, it passes at once.
        /// </summary>
        private UpsertOrderResponse MealSeatsAllocated(eExtraType_t Meal)
        {
            if (!Request.Approved(ValidError_t.MealSeatsAllocated))
            {
                // With no seats on the order the string stays null and is passed to GetSeat as is.
                string seat = null;
                if (Request.Order.Seats != null && Request.Order.Seats.Count > 0)
                {
                    // Builds a three-part "a;b;c" string from Order.Seats, placing each Seat at
                    // position Extra − 1. Extra must therefore be 1, 2 or 3, or the index throws;
                    // unset positions stay 0, and a repeated Extra keeps the last seat. For
                    // example, Extra 1 with Seat 2 and Extra 3 with Seat 1 gives "2;0;1".
                    var seats = new byte[3];
                    foreach (var os in Request.Order.Seats)
                        seats[os.Extra - 1] = os.Seat;
                    seat = string.Format("{0};{1};{2}", seats[0], seats[1], seats[2]);
                }
                // A result of 0 from GetSeat for this meal means no seat. AgentNet gets a plain
                // message, and other levels get a Continue prompt.
                if (GalvaRix.Reaturante_Seats.CResturante_Seats.GetSeat(seat, Meal) == 0)
                {
                    if (Request.Permission == ePermissionLevel.AgentNet)
                        return new UpsertOrderResponse
                        {
                            Ok = false,
                            Error = ValidError_t.MealSeatsAllocated,
                            Message = Model.Translate("BEZbrain.HasNot_Meal_Seat", Request.Lang)
                        };
                    return new UpsertOrderResponse
                    {
                        Ok = false,
                        Error = ValidError_t.MealSeatsAllocated,
                        Message = string.Format("{0}\n{1}?", Model.Translate("BEZbrain.HasNot_Meal_Seat", Request.Lang), Model.Translate("Continue", Request.Lang))
                    };
                }
            }
            return new UpsertOrderResponse { Ok = true };
        }

    }
}
