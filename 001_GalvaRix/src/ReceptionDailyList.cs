/*
 * Builds the reception desk's day view for one item, or for each son item of a head office, as a
 * flat, ordered list of typed rows. Each item gets an item row, then its branchless sub item rows,
 * then per branch a branch row and its sub item rows; each sub item row is followed by the
 * reservation rows that pass the filters, and the item ends with a header and rows for orders that
 * have adds but no reservation line. The List getter drives all of it: it reads DailyReservations,
 * which on check-out views merges today's and yesterday's reservations through ResComparer, and it
 * calls IsClean, ToCleanings and HasRemark for each reservation row. Vacancies are counted per sub
 * item and summed into the item row while the rows are built. The result is cached in _List, so
 * Filters and Day must be set before the first read.
 */
using EldeTro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using EldeTro.Cache;
using RalteRia.Data.Cache;

namespace GalvaRix
{
    /// <summary>
    /// Overrides two lazy properties of CalendarDailyList: List, which builds the rows, and
    /// DailyReservations, which on check-out views widens the reservation source to the night
    /// before.
    /// </summary>
    public class ReceptionDailyList : CalendarDailyList
    {
        /// <summary>
        /// The build runs only while _List is null, so every later read returns the same rows even
        /// if the filters change in between.
        /// </summary>
        public override CalendarList List
        {
            get
            {
                if (_List == null)
                {

                    // Lines starts empty, and each assignment to the Lines member below hands on
                    // the next row, so the order of those assignments is the order of the rows.
                    _List = new CalendarList() { Lines = new List<CalendarLine>() };
                    List<bxItemx> items = new List<bxItemx>();

                    // At a head office the rows cover each son item rather than the office item
                    // itself; otherwise they cover only the one item with ItemId.
                    if (HeadOffice)
                    {
                        items = Data.Item(ItemId).Sons.Values.ToList();
                    }
                    else
                    {
                        items.Add(Data.Item(ItemId));
                    }

                    if (Filters.SubItem > 0)
                    {
                        // A sub item filter is turned into item and branch filters: the matching
                        // sub item of ItemId sets Filters.ItemId and Filters.BranchId, so the
                        // later steps narrow to its branch. The match must exist, since [0] on an
                        // empty list throws.
                        var SI = Data.SubItemAsList(ItemId).Where(N => N.iItemId == ItemId && N.iSubItemId == Filters.SubItem).ToList()[0];
                        Filters.ItemId = SI.iItemId;
                        Filters.BranchId = SI.iItemBranchId;
                    }
                    if (Filters.ItemId > 0)
                    {
                        // At a head office this keeps every son, whatever Filters.ItemId holds;
                        // elsewhere only the item whose id equals the filter stays, which can
                        // leave no items and so no rows.
                        items = items.Where(I => HeadOffice || I.iItemId == Filters.ItemId).ToList();
                    }
                    foreach (bxItemx Item in items)
                    { //item or suit lines
                        // An item that is its own parent is skipped only when there are several
                        // items; as the only item it still gets its rows.
                        if (Item.iItemId == Item.iParentItemId && items.Count > 1)
                        {//Suit
                            continue;
                        }

                        //Item Line
                        ItemLine ItemLine = new ItemLine() { ItemId = Item.iItemId, Name = Item.sName, OBStatus = Data.ItemOverBooking(Item.iItemId, Day).iStatus };
                        // The item row is emitted before its sub items with Qty and Vacs still at
                        // zero; the sub item loops below add to this same ItemLine object
                        // afterwards.
                        Lines = ItemLine;
                                                
                        //sub items without branches lines
                        List<bxSubItems> SubItemLines = new List<bxSubItems>();
                        // Sub items without a branch are listed only when no branch filter is set,
                        // and only those with iQty above zero that are not hidden.
                        if (Filters.BranchId == 0)
                        {
                            SubItemLines = Data.SubItemAsList(Item.iItemId).Where(SI => SI.iItemId == Item.iItemId && SI.iItemBranchId == 0 && SI.iQty > 0 && !SI.bHide).ToList();

                            // With a sub item filter only that sub item remains; without one, the
                            // branchless sub items are ordered by iSort.
                            if (Filters.SubItem > 0)
                            {
                                SubItemLines = SubItemLines.Where(N => N.iSubItemId == Filters.SubItem && !N.bHide).ToList();
                            }
                            else
                            {
                                SubItemLines = SubItemLines.OrderBy(N => N.iSort).ToList();
                            }
                        }

                        foreach (var SubItem in SubItemLines)
                        {//sub item line
                            SubItemLine SubItemLine = new SubItemLine()
                            {
                                ItemId = SubItem.iItemId,
                                SubItemId = SubItem.iSubItemId,
                                Name = Lang == eLang_t.Heb ? SubItem.sName : SubItem.sName_1,
                                Dorm = (byte)(SubItem.bDorm ? 1 : 0),
                                Qty = SubItem.iQty
                            };
                            Lines = SubItemLine;
                            // Vacs starts at the sub item's quantity and drops as reservations are
                            // seen; it is an int, so it can go below zero before it is clamped.
                            int Vacs = SubItem.iQty;

                            #region SubItem Reservation Lines
                            // Reservations are matched to the sub item by iSubItemId alone, then
                            // narrowed by the order and room filters; these filters also change
                            // the vacancy count, since only the remaining reservations are
                            // subtracted.
                            var SubItemReservations = DailyReservations.Where(R => R.iSubItemId == SubItem.iSubItemId).ToList();
                            if (Filters.Order > 0)
                            {
                                SubItemReservations = SubItemReservations.Where(D => D.iOrderId == Filters.Order).ToList();
                            }
                            if (Filters.Room > 0)
                            {
                                SubItemReservations = SubItemReservations.Where(D => D.iRoomId == Filters.Room).ToList();
                            }
                            foreach (var Res in SubItemReservations)
                            {
                                // A reservation with an order takes vacancies and may yield a row;
                                // one with iOrderId of zero or less takes a single vacancy and
                                // yields no row.
                                if (Res.iOrderId > 0)
                                {
                                    // Dorm and bed-managed sub items lose one vacancy per guest
                                    // and others one per reservation, in both cases only for
                                    // iLineType 0. Example: a dorm of 10 beds with type 0 stays of
                                    // 2+1 and 3+0 guests has 10-3-3 = 4 left.
                                    if (SubItem.bDorm || SubItem.bMngByBed)
                                    {//count arrival people
                                        short Adults = Res.iAdults;
                                        short Children = Res.iChilds;

                                        if (Res.iLineType == 0)
                                        {
                                            Vacs = (short)(Vacs - (Adults + Children));
                                        }
                                    }
                                    else
                                    {
                                        if (Res.iLineType == 0)
                                        {
                                            Vacs--;
                                        }
                                    }

                                    // The order header is looked up by item, order and line type,
                                    // and it supplies the client, agent, remarks, flag and pay
                                    // state of the row.
                                    bxOrders Res_Order = Data.ResHeader(Res.iItemId, Res.iOrderId, Res.iLineType);

                                    bxClientLight Client = Data.ClientLight(ClientsItemId(Res.iItemId), Res_Order.iClientId);

                                    // The client filter accepts a match on either the order's
                                    // client or the reservation's own client. Vacancies were
                                    // already taken above, so reservations of other clients still
                                    // lower the count even though their rows are left out.
                                    if (Filters.Client <= 0 || Res_Order.iClientId == Filters.Client || Res.iClientId == Filters.Client)
                                    {
                                        string ClientName = this.ClientName(ClientsItemId(Res.iItemId), Res_Order.iClientId, Res.iClientId, Res_Order.iResMode == 0);

                                        // The check-in/out code is stored on the row and also
                                        // decides, through HasRemark, whether remarks are flagged.
                                        short CheckInOut = CheckinOut(Res, Day);
                                        // The coupon flag passed in is 1 only for a coupon
                                        // reservation outside a package, and the same condition
                                        // goes to ToCouponRecieved, so a package reservation is
                                        // passed 0 even when bCoupon is set.
                                        Tuple<byte, byte> Coupons = ToCoupons(Res.iItemId, Res.iOrderId, Res.iLineType, Res.iLineId, (byte)(Res.bCoupon && Res.iPackageId == 0 ? 1 : 0), ToCouponRecieved(Res.bCoupon && Res.iPackageId == 0, Res.iItemId, Res.iLineId));
                                        // Paid is built in two steps: ToPaid gives a first value
                                        // from the order and the reservation, then this.Paid
                                        // revisits that value with the order's adds and the
                                        // reservation line ids.
                                        byte Paid = ToPaid(Res_Order, Res, Res.iItemId, Res.iLineId);
                                        Paid = this.Paid(Res_Order, Paid, Data.Adds(Res.iItemId, Res.iOrderId, Res.iLineType), Res.iItemId, Res.iLineId, Res.iResLineId);

                                        // The clean state is worked out once and reused:
                                        // ToCleanings only looks up a reason when IsClean gave 0.
                                        byte IsClean = this.IsClean(Res.iItemId, Res.iRoomId);
                                        Tuple<string, string> Cleanings = ToCleanings(IsClean, Res.iItemId, Res.iRoomId);


                                        // The braces after the constructor form a plain block, not
                                        // an object initializer; they make the same set of
                                        // assignments as the initializer in the branch loop
                                        // further down.
                                        ReceptionResLine ReceptionResLine = new ReceptionResLine();
                                        {
                                            ReceptionResLine.ItemId = Res.iItemId;
                                            ReceptionResLine.LineType = Res.iLineType;
                                            ReceptionResLine.OrderId = Res.iOrderId;
                                            ReceptionResLine.CheckinOut = CheckInOut;
                                            ReceptionResLine.RoomStatus = RoomStatus(Res.iRoomStatus, Res.iFlag); ;
                                            ReceptionResLine.Agent = Res_Order.iAgentId;
                                            // The agent name takes two lookups: the agent record
                                            // gives a client id, and that client's full name is
                                            // shown. With no agent it is an empty string.
                                            ReceptionResLine.AgentName = Res_Order.iAgentId > 0 ? Data.ClientLight(ClientsItemId(Res.iItemId), Data.Agent(ClientsItemId(Res.iItemId), Res_Order.iAgentId).iClientId).sFullName : "";
                                            ReceptionResLine.Coupon = Coupons.Item1;
                                            ReceptionResLine.CouponRecieved = Coupons.Item2;
                                            ReceptionResLine.Name = ClientName;
                                            ReceptionResLine.OTH_HU = Res_Order.iOTH_HU;
                                            ReceptionResLine.Nights = ToNights(Res.dtStart, Res.dtEnd);
                                            ReceptionResLine.Night = ToNight(Res_Order.dtStart.Date);
                                            ReceptionResLine.RoomName = ToRoomName(SubItem.iItemId, Res.iRoomId);
                                            ReceptionResLine.RoomId = Res.iRoomId;
                                            ReceptionResLine.SubItem = Lang == eLang_t.Heb ? SubItem.sName : SubItem.sName_1;
                                            ReceptionResLine.ResLineId = Res.iResLineId;
                                            ReceptionResLine.LineId = Res.iLineId;
                                            ReceptionResLine.HasRemark = HasRemark(CheckInOut, Res_Order.sRemark, Res_Order.sPrivateRemark, Res.sRemark);
                                            // If the light client lookup returns an id of zero or
                                            // less, the order's own client id is kept instead.
                                            ReceptionResLine.ClientId = Client.iClientId > 0 ? Client.iClientId : Res_Order.iClientId;
                                            ReceptionResLine.ResMode = (byte)Res_Order.iResMode;
                                            ReceptionResLine.Flag = Res_Order.iFlag;
                                            ReceptionResLine.Paid = Paid;
                                            ReceptionResLine.InvoiceStatus = InvoiceStatus(Res.bPaid,(byte)Res.iLineType);
                                            ReceptionResLine.Adults = Res.iAdults;
                                            ReceptionResLine.Children = Res.iChilds;
                                            ReceptionResLine.Clean = IsClean;
                                            ReceptionResLine.CleanDesc = Cleanings.Item1;
                                            ReceptionResLine.CleanColor = Cleanings.Item2;
                                            ReceptionResLine.HasSurveys = (byte)(HasSurveys(Res_Order.iFlag) ? 1 : 0);
                                        };

                                        Lines = ReceptionResLine;

                                    }
                                }
                                else
                                {
                                    // A reservation with no order still holds a place, whatever
                                    // its line type.
                                    Vacs--;
                                }
                            }
                            // Vacancies are clamped at zero: a room sub item of 2 with three type
                            // 0 reservations reaches -1 and shows 0.
                            SubItemLine.Vacs = (short)(Vacs < 0 ? 0 : Vacs);
                            // Item totals add each sub item's quantity and its clamped vacancies,
                            // so an overbooked sub item adds 0, not a negative number, to
                            // ItemLine.Vacs.
                            ItemLine.Qty = (short)(ItemLine.Qty + SubItem.iQty);
                            ItemLine.Vacs = (short)(ItemLine.Vacs + SubItemLine.Vacs);
                            #endregion
                        }
                        #region Branches
                        //branch lines
                        List<bxItemBranchx> Branches = Data.Branches(Item.iItemId);
                        // A null branch list is treated as no branches.
                        if (Branches == null)
                        {
                            Branches = new List<bxItemBranchx>();
                        }
                        // With a branch filter only that branch is kept, including a branch set
                        // from the sub item filter above.
                        if (Filters.BranchId > 0)
                        {
                            Branches = Branches.Where(B => B.iItemBranchId == Filters.BranchId).ToList();
                        }
                        foreach (bxItemBranchx Branch in Branches)
                        {//sub item lines
                            // Unlike the branchless sub items, these keep the order in which
                            // SubItemAsList returns them; they are not sorted by iSort.
                            var SubItemBranchLines = Data.SubItemAsList(Item.iItemId).Where(SI => SI.iItemId == Item.iItemId && SI.iItemBranchId == Branch.iItemBranchId && SI.iQty > 0 && !SI.bHide).ToList();

                            if (Filters.SubItem > 0)
                            {
                                SubItemBranchLines = SubItemBranchLines.Where(BS => BS.iSubItemId == Filters.SubItem).ToList();
                            }

                            for (int SubItemi = 0; SubItemi < SubItemBranchLines.Count(); SubItemi++)
                            {//sub item line
                                // The branch row is written just before its first sub item, so a
                                // branch with no visible sub items produces no row at all.
                                if (SubItemi == 0)
                                {
                                    Lines = new BranchLine() { BranchId = Branch.iItemBranchId, Name = Branch.sName };

                                }

                                var SubItem = SubItemBranchLines[SubItemi];

                                SubItemLine SubItemLine = new SubItemLine()
                                {
                                    ItemId = SubItem.iItemId,
                                    SubItemId = SubItem.iSubItemId,
                                    Name = Lang == eLang_t.Heb ? SubItem.sName : SubItem.sName_1,
                                    Dorm = (byte)(SubItem.bDorm ? 1 : 0),
                                    Qty = SubItem.iQty,
                                };
                                Lines = SubItemLine;


                                // Vacancy counting and row building from here repeat the
                                // branchless loop above, with the same rules for line type, dorms,
                                // orderless reservations and the client filter.
                                int Vacs = SubItem.iQty;
                                #region SubItem Reservation Lines
                                var SubItemReservations = DailyReservations.Where(R => R.iSubItemId == SubItem.iSubItemId).ToList();
                                if (Filters.Order > 0)
                                {
                                    SubItemReservations = SubItemReservations.Where(D => D.iOrderId == Filters.Order).ToList();
                                }
                                if (Filters.Room > 0)
                                {
                                    SubItemReservations = SubItemReservations.Where(D => D.iRoomId == Filters.Room).ToList();
                                }

                                foreach (var Res in SubItemReservations)
                                {
                                    if (Res.iOrderId > 0)
                                    {
                                        if (SubItem.bDorm || SubItem.bMngByBed)
                                        {//count arrival people
                                            short Adults = Res.iAdults;
                                            short Children = Res.iChilds;

                                            if (Res.iLineType == 0)
                                            {
                                                Vacs = (short)(Vacs - (Adults + Children));
                                            }
                                        }
                                        else
                                        {
                                            if (Res.iLineType == 0)
                                            {
                                                Vacs--;
                                            }
                                        }

                                        bxOrders Res_Order = Data.ResHeader(Res.iItemId, Res.iOrderId, Res.iLineType);


                                        bxClientLight Client = Data.ClientLight(ClientsItemId(Res.iItemId), Res_Order.iClientId);

                                        if (Filters.Client <= 0 || Res_Order.iClientId == Filters.Client || Res.iClientId == Filters.Client)
                                        {
                                            string ClientName = this.ClientName(ClientsItemId(Res.iItemId), Res_Order.iClientId, Res.iClientId, Res_Order.iResMode == 0);

                                            short CheckInOut = CheckinOut(Res, Day);
                                            Tuple<byte, byte> Coupons = ToCoupons(Res.iItemId, Res.iOrderId, Res.iLineType, Res.iLineId, (byte)(Res.bCoupon && Res.iPackageId == 0 ? 1 : 0), ToCouponRecieved(Res.bCoupon && Res.iPackageId == 0, Res.iItemId, Res.iLineId));
                                            byte Paid = ToPaid(Res_Order, Res, Res.iItemId, Res.iLineId);
                                            Paid = this.Paid(Res_Order, Paid, Data.Adds(Res.iItemId, Res.iOrderId, Res.iLineType), Res.iItemId, Res.iLineId, Res.iResLineId);
                                            byte IsClean = this.IsClean(Res.iItemId, Res.iRoomId);
                                            Tuple<string, string> Cleanings = ToCleanings(IsClean, Res.iItemId, Res.iRoomId);
                                            // Same fields as the branchless row, set through an
                                            // object initializer. Night gets Res_Order.dtStart as
                                            // it is, where the branchless row passes dtStart.Date.
                                            ReceptionResLine ReceptionResLine = new ReceptionResLine()
                                            {
                                                ItemId = Res.iItemId,
                                                LineType = Res.iLineType,
                                                OrderId = Res.iOrderId,
                                                CheckinOut = CheckInOut,
                                                RoomStatus = RoomStatus(Res.iRoomStatus, Res.iFlag),
                                                Agent = Res_Order.iAgentId,
                                                AgentName = Res_Order.iAgentId > 0 ? Data.ClientLight(ClientsItemId(Res.iItemId), Data.Agent(ClientsItemId(Res.iItemId), Res_Order.iAgentId).iClientId).sFullName : "",
                                                Coupon = Coupons.Item1,
                                                CouponRecieved = Coupons.Item2,
                                                Name = ClientName,
                                                OTH_HU = Res_Order.iOTH_HU,
                                                Nights = ToNights(Res.dtStart, Res.dtEnd),
                                                Night = ToNight(Res_Order.dtStart),
                                                RoomName = ToRoomName(SubItem.iItemId, Res.iRoomId),
                                                RoomId = Res.iRoomId,
                                                SubItem = Lang == eLang_t.Heb ? SubItem.sName : SubItem.sName_1,
                                                ResLineId = Res.iResLineId,
                                                LineId = Res.iLineId,
                                                HasRemark = HasRemark(CheckInOut, Res_Order.sRemark, Res_Order.sPrivateRemark, Res.sRemark),
                                                ClientId = Client.iClientId > 0 ? Client.iClientId : Res_Order.iClientId,
                                                ResMode = (byte)Res_Order.iResMode,
                                                Flag = Res_Order.iFlag,
                                                Paid = Paid,
                                                InvoiceStatus = InvoiceStatus(Res.bPaid, (byte)Res.iLineType),
                                                Adults = Res.iAdults,
                                                Children = Res.iChilds,
                                                Clean = IsClean,
                                                CleanDesc = Cleanings.Item1,
                                                CleanColor = Cleanings.Item2,
                                                HasSurveys = (byte)(HasSurveys(Res_Order.iFlag) ? 1 : 0)
                                            };
                                            Lines = ReceptionResLine;
                                        }
                                    }
                                    else
                                    {
                                        Vacs--;
                                    }
                                }
                                // Clamping and item totals work as in the branchless loop.
                                SubItemLine.Vacs = (short)(Vacs < 0 ? 0 : Vacs);
                                ItemLine.Qty = (short)(ItemLine.Qty + SubItem.iQty);
                                ItemLine.Vacs = (short)(ItemLine.Vacs + SubItemLine.Vacs);
                                #endregion
                            }
                        }
                        #endregion

                        //reservations with no reservation line
                        if (Filters.BranchId == 0 && Filters.Room == 0)
                        {
                            // A fixed sub item id of 999999 marks the header row of this section;
                            // the header is written even when no order follows it, and its title
                            // comes from the translation key exactly as written.
                            Lines = new SubItemLine() { SubItemId = 999999, Name = Data.Translate("ResWithNoLina", Lang), Dorm = 0, ItemId = Item.iItemId };

                            // Order headers for the item on Day.Date; a null result is treated as
                            // none.
                            List<bxOrders> Orders = Data.ResHeader(Item.iItemId, Day.Date);
                            if (Orders == null)
                            {
                                Orders = new List<bxOrders>();
                            }
                            // Only orders with iStatus 1 and iResMode 7 count here, in ascending
                            // order id.
                            Orders = Orders.Where(AO => AO.iStatus == 1 && AO.iResMode == 7).OrderBy(AO => AO.iOrderId).ToList();

                            foreach (var _Order in Orders)
                            {
                                // Here the client filter checks only the order's client, as there
                                // is no reservation line to match.
                                if (Filters.Client <= 0 || _Order.iClientId == Filters.Client)
                                { //adds
                                    List<bxAdds> Adds = Data.Adds(_Order.iItemId, _Order.iOrderId, _Order.iLineType);
                                    if (Adds != null)
                                    {
                                        // Adds are kept when iLineStatus is 1 and, with an order
                                        // filter, when they belong to that order; an order whose
                                        // adds all drop out gives no row.
                                        Adds = Adds.Where(OA => OA.iLineStatus == 1).ToList();
                                        if (Filters.Order > 0)
                                        {
                                            Adds = Adds.Where(O => O.iOrderId == Filters.Order).ToList();
                                        }
                                        if (Adds.Count > 0)
                                        {
                                            List<xAdds> AddsHeaders = AddsAsGropup(Adds);
                                            // Coupon state comes from the first grouped add. When
                                            // AddsAsGropup returns nothing both flags are 0, and
                                            // CouponRecieved is cleared whenever Coupon is 0.
                                            byte Coupon = (byte)(AddsHeaders.Count == 0 ? 0 : (AddsHeaders[0].bCoupon ? 1 : 0));
                                            byte CouponRecieved = (byte)(AddsHeaders.Count == 0 ? 0 : (AddsHeaders[0].bCouponRecieved ? 1 : 0));
                                            if (Coupon == 0)
                                            {
                                                CouponRecieved = 0;
                                            }
                                            // This ToPaid overload works from the order and
                                            // whether the order has a coupon.
                                            byte Paid = ToPaid(_Order, Coupon == 1);
                                            // The row marks itself with NoRoom 1, CheckinOut 9 and
                                            // ResMode 99, with zero nights and no line id;
                                            // ResLineId comes from the first kept add. HasRemark
                                            // gets 2, so any order remark or private remark sets
                                            // the flag.
                                            Lines = new ReceptionResLine()
                                            {
                                                NoRoom = 1,
                                                ItemId = _Order.iItemId,
                                                LineType = _Order.iLineType,
                                                OrderId = _Order.iOrderId,
                                                CheckinOut = 9,
                                                Agent = _Order.iAgentId,
                                                AgentName = _Order.iAgentId > 0 ? Data.ClientLight(ClientsItemId(_Order.iItemId), Data.Agent(ClientsItemId(_Order.iItemId), _Order.iAgentId).iClientId).sFullName : "",
                                                Name = Data.ClientLight(ClientsItemId(_Order.iItemId), _Order.iClientId).sFullName,
                                                OTH_HU = _Order.iOTH_HU,
                                                Nights = 0,
                                                Night = 0,
                                                ResLineId = Adds[0].iReservationLineId,
                                                LineId = 0,
                                                Coupon = Coupon,
                                                CouponRecieved = CouponRecieved,
                                                ClientId = _Order.iClientId,
                                                ResMode = 99,
                                                Flag = _Order.iFlag,
                                                Paid = Paid,
                                                InvoiceStatus = InvoiceStatus(_Order.bPaid, (byte)_Order.iLineType),
                                                RoomStatus = _Order.iRoomStatus,
                                                Clean = (byte)0,
                                                HasRemark = HasRemark(2, _Order.sRemark, _Order.sPrivateRemark, null),
                                                HasSurveys = (byte)(HasSurveys(_Order.iFlag) ? 1 : 0)
                                            };
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Returns the cached rows; after the first build, later changes to Filters, Day or
                // the data are not seen.
                return _List;
            }
        }
        /// <summary>
        /// Gives 1 for a clean room and 0 otherwise, and 0 whenever RoomId is 0 or no reception
        /// info exists. A clean mark later than both check-in and check-out counts as clean.
        /// Example: a mark at 10:00 after a 09:00 check-out, for a stay that checked in the day
        /// before, gives 1.
        /// </summary>
        private byte IsClean(short ItemId, short RoomId)
        {
            if (RoomId == 0)
            {
                return (byte)0;
            }

            bxRoomReceptionInfo Info = Data.RoomReceptionInfo(ItemId, RoomId);

            if (Info == null)
            {
                return (byte)0;
            }
            else
            {

                if ((Info.dtMarkClean > Info.dtCheckIn) && (Info.dtMarkClean > Info.dtCheckOut))
                { //good
                    return (byte)1;
                }
                else
                {//i have to check wheater i can have a clean room
                    // Without such a mark, the room's own bClean flag decides, but only when
                    // check-in is on or before today's date or on or before the room's
                    // dtCleanDate; a future check-in after the clean date gives 0, as does a
                    // missing room record.
                    bxtblSIRoomsNames Room = Data.RoomName(ItemId, RoomId);
                    if (Room != null)
                    {
                        if (Room.bClean)
                        {
                            if (Info.dtCheckIn <= DateTime.Now.Date || Info.dtCheckIn <= Room.dtCleanDate)
                            {
                                return (byte)(Room.bClean ? 1 : 0);
                            }
                            else
                            {
                                return (byte)0;
                            }

                        }
                        else
                        {
                            return (byte)0;
                        }
                    }
                    else
                    {
                        return (byte)0;
                    }
                }
            }


        }
        /// <summary>
        /// Returns the description and the short description of the room's clean type, which become
        /// CleanDesc and CleanColor. A clean room, a missing room, an iCleanId of zero or less or
        /// an unknown clean type each give two nulls.
        /// </summary>
        private Tuple<string, string> ToCleanings(byte Clean, short ItemId, short RoomId)
        {
            if (Clean == 1)
            {
                return new Tuple<string, string>(null, null);
            }
            bxtblSIRoomsNames Room = Data.RoomName(ItemId, RoomId);
            if (Room != null)
            {
                if (Room.iCleanId > 0)
                {
                    bxCleanTypes CleanReason = Data.CleanType(ItemId, Room.iCleanId);
                    if (CleanReason != null)
                    {
                        return new Tuple<string, string>(CleanReason.sDesc, CleanReason.sShortDesc);
                    }
                }
            }
            return new Tuple<string, string>(null, null);
        }
        /// <summary>
        /// Flags remarks only for CheckinOut -1 or 2, and then only when any of the three remark
        /// strings is non-empty. Example: CheckinOut 1 with an order remark gives 0; CheckinOut 2
        /// with only a room remark gives 1.
        /// </summary>
        private byte HasRemark(short CheckinOut, string Remark, string PrivateRemark, string RoomRemark)
        {
            if ((CheckinOut == -1 || CheckinOut == 2) && (!string.IsNullOrEmpty(Remark) || !string.IsNullOrEmpty(PrivateRemark) || !string.IsNullOrEmpty(RoomRemark)))
            {
                return (byte)1;
            }
            else
            {
                return (byte)0;
            }
        }
        /// <summary>
        /// On check-out views the reservations of the day before are merged in and cached in
        /// _DailyReservations; other views defer to the base property on every read and store
        /// nothing here.
        /// </summary>
        protected override List<bxReservations> DailyReservations
        {
            get
            {
                if (_DailyReservations == null)
                {
                    if (CheckOut)
                    {//chaeck out
                        _DailyReservations = new List<bxReservations>();

                        if (HeadOffice)
                        {
                            // At a head office each son's reservations are combined with Union,
                            // which here uses the default equality of bxReservations, not
                            // ResComparer.
                            List<bxItemx> sons = Data.Item(ItemId).Sons.Values.ToList();
                            foreach (bxItemx Son in sons)
                            {
                                _DailyReservations = _DailyReservations.Union(OverNightReservations(Son.iItemId)).ToList();
                            }
                        }
                        else
                        {
                            _DailyReservations = OverNightReservations(ItemId);
                        }
                        // The merged list is sorted by order id, and the Where filters in the List
                        // getter keep that order, so reservation rows inside each sub item follow
                        // it.
                        _DailyReservations = _DailyReservations.OrderBy(D => D.iOrderId).ToList<bxReservations>();
                    }
                    else
                    {
                        return base.DailyReservations;
                    }
                }
                return _DailyReservations;
            }
        }
        /// <summary>
        /// Combines the reservations of Day with those of the day before. Union keeps today's copy
        /// when both days hold the same item and line id, and yields the rest in
        /// today-then-yesterday order.
        /// </summary>
        private List<bxReservations> OverNightReservations(short ItemId)
        {
            List<bxReservations> Previous = Data.Reservations(ItemId, Day.AddDays(-1), Day.AddDays(-1));

            return Data.Reservations(ItemId, Day, Day).Union(Previous, new ResComparer()).ToList<bxReservations>();
        }
        /// <summary>
        /// Tests bit 256 of the order flag. Example: 260 (256+4) gives true, and 255 gives false.
        /// </summary>
        private bool HasSurveys(int Flag)
        {
            return (Flag & 256) == 256;
        }
    }
    /// <summary>
    /// Treats two reservations as the same when both the item id and the line id match.
    /// </summary>
    public class ResComparer : IEqualityComparer<bxReservations>
    {
        public bool Equals(bxReservations X, bxReservations Y)
        {
            return X.iItemId == Y.iItemId && X.iLineId == Y.iLineId;
        }

        // If Equals() returns true for a pair of objects
        // then GetHashCode() must return the same value for these objects.

        public int GetHashCode(bxReservations Res)
        {
            // Hashing on iOrderId keeps the Equals rule only if reservations with the same item
            // and line id also share an order id; otherwise Union may keep both of them.
            return Res.iOrderId.GetHashCode();
        }

    }

    /// <summary>
    /// Serializable result of a day view: settings and date parts for the client side, plus the
    /// rows in Lines and the day remarks. In this code the List getter fills only Lines.
    /// </summary>
    public class CalendarList
    {
        public short All0_CheckIn1_checkOut2_CheckStay4 { get; set; }
        public short iLang { get; set; }
        public byte bHeadOffice { get; set; }
        public byte bFiveButtons { get; set; }
        public byte dir { get; set; }
        public string dtDate { get; set; }
        public int iYear { get; set; }
        public int iMonth { get; set; }
        public int iDay { get; set; }
        public short wd { get; set; }
        public byte bEchResGetColor { get; set; }
        public byte bMarkCleanRooms { get; set; }
        public byte bKeyCodingSystem { get; set; }
        public byte bPrnBracelet { get; set; }
        public List<CalendarLine> Lines { get; set; }
        public List<DayRemark> DayRemark { get; set; }


    }
    /// <summary>
    /// Zero in any field means no filtering on it, since the List getter tests each value against
    /// zero (Client against zero or less). The getter itself overwrites ItemId and BranchId when
    /// SubItem is set.
    /// </summary>
    public class Filter
    { //Just for CalendarDailyList
        public short ItemId { get; set; }
        public short BranchId { get; set; }
        public int SubItem { get; set; }
        public int Order { get; set; }
        public int Client { get; set; }
        public short Room { get; set; }
    }
    /// <summary>
    /// XmlInclude registers each derived row type so that XmlSerializer can write and read them
    /// through the CalendarLine element type of CalendarList.Lines.
    /// </summary>
    [XmlInclude(typeof(ItemLine)), XmlInclude(typeof(BranchLine)), XmlInclude(typeof(SubItemLine)), XmlInclude(typeof(ResLine)), XmlInclude(typeof(ReceptionResLine))]
    public class CalendarLine
    {

    }
    /// <summary>
    /// Row for an item; Qty and Vacs start at zero and are summed from its sub item rows by the
    /// List getter.
    /// </summary>
    public class ItemLine : CalendarLine
    {
        public short ItemId { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public short Qty { get; set; }
        public short Vacs { get; set; }
        public short OBStatus { get; set; }

        /// <summary>
        /// Type is fixed in the constructor, so each serialized row carries its kind as a string,
        /// "item" here.
        /// </summary>
        public ItemLine()
        {
            this.Type = "item";
        }
    }
    /// <summary>
    /// Row that opens the sub item rows of one branch, with Type fixed to "branch".
    /// </summary>
    public class BranchLine : CalendarLine
    {
        public short BranchId { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }

        public BranchLine()
        {
            this.Type = "branch";
        }
    }
    /// <summary>
    /// Row for a sub item, or for the 999999 header of orders without a reservation line; Vacs is
    /// set only after its reservations have been counted, and Type is fixed to "subitem".
    /// </summary>
    public class SubItemLine : CalendarLine
    {
        public short ItemId { get; set; }
        public int SubItemId { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public byte Dorm { get; set; }
        public short Vacs { get; set; }
        public short Qty { get; set; }
        public short Beds { get; set; }
        public SubItemLine()
        {
            this.Type = "subitem";
        }
    }


}
