/*
 * Builds the display rows for one calendar day. The rows cover one property or, in head-office
 * mode, every child property: an item row, its sub-item rows with reservation rows beneath them,
 * branch-grouped sub-items, then rows for orders that have no room line. The List getter does all
 * the work on first read. It pulls the day's reservations from the lazily loaded DailyReservations
 * and calls the To* and Paid helpers per reservation to get check-in state, coupon flags, paid
 * status, night counts and remarks. Rows are appended through the write-only Lines setter, so the
 * hierarchy exists only in the order rows are added. List and DailyReservations are both cached,
 * so Day, ItemId, HeadOffice and Filters must be set before either is read.
 */
using EldeTro;
using EldeTro.Cache;
using RalteRia.Data;
using RalteRia.Data.Cache;
using RalteRia.Data.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalvaRix
{
    /// <summary>
    /// Data, Filters, Day, ItemId, Lang and HeadOffice must be assigned before List is read,
    /// because the getter dereferences Data and Filters without null checks.
    /// </summary>
    public class CalendarDailyList
    {
        /// <summary>
        /// Holds the built result. It stays null until the first read of List, and the Lines setter
        /// appends to it, so that setter works only after the getter has created it.
        /// </summary>
        protected CalendarList _List;
        /// <summary>
        /// Holds the day's reservations sorted by order id, filled on the first read of
        /// DailyReservations.
        /// </summary>
        protected List<bxReservations> _DailyReservations;

        public DateTime Day { get; set; }
        public Filter Filters { get; set; }

        public short ItemId { get; set; }
        public eLang_t Lang { get; set; }
        public bool HeadOffice { get; set; }
        public bool CheckOut { get; set; }

        /// <summary>
        /// Maps an item id to the id used for client lookups for that item, filled by ClientsItemId
        /// so that each item costs one WhoAmI call.
        /// </summary>
        Dictionary<short, short> _ClientsItemIds = new Dictionary<short, short>();

        public BCDBInterface Data { get; set; }
        public virtual CalendarList List
        {
            get
            {
                // The list is built once, and every later read returns the same object even if the
                // input properties have changed since.
                if (_List == null)
                {
                    _List = new CalendarList();
                    _List.Lines = new List<CalendarLine>();

                    List<bxItemx> Items = new List<bxItemx>();
                    // In head-office mode every child of ItemId is a candidate item; otherwise
                    // only ItemId itself is.
                    if (HeadOffice)
                    {
                        Items = Data.Item(ItemId).Sons.Values.ToList();
                    }
                    else
                    {
                        Items.Add(Data.Item(ItemId));
                    }
                    // A sub-item filter overwrites the item and branch filters with the owner of
                    // that sub-item, which changes the shared Filters object. The lookup takes the
                    // first match under ItemId, so a match must exist: with none, indexing the
                    // empty list throws.
                    if (Filters.SubItem > 0)
                    {
                        bxSubItems FilteredSubItem = Data.SubItemAsList(ItemId).Where(SI => SI.iItemId == ItemId && SI.iSubItemId == Filters.SubItem).ToList()[0];
                        Filters.ItemId = FilteredSubItem.iItemId;
                        Filters.BranchId = FilteredSubItem.iItemBranchId;
                    }
                    // In head-office mode this predicate is true for every item, so the item
                    // filter only narrows the single-item list.
                    if (Filters.ItemId > 0)
                        Items = Items.Where(I => HeadOffice || I.iItemId == Filters.ItemId).ToList();

                    foreach (bxItemx Item in Items)
                    {
                        // When several items are listed, an item that is its own real parent is
                        // skipped, so only its children get rows.
                        if (Item.iItemId == Item.iRealParentItemId && Items.Count > 1)
                            continue;
                        // Item row. Its Qty and Vacs start at zero and are summed from every
                        // sub-item below it, branch and non-branch alike.
                        ItemLine il =
                        new ItemLine()
                        {
                            ItemId = Item.iItemId,
                            Name = Item.sName,
                            OBStatus = Data.ItemOverBooking(Item.iItemId, Day).iStatus
                        };
                        // Assigning to Lines appends the row to the list rather than replacing
                        // anything.
                        Lines = il;

                        #region SubItems
                        List<bxSubItems> SubItems = new List<bxSubItems>();
                        // Sub-items outside any branch (branch 0) are listed only when no branch
                        // filter is set. With a branch filter, only that branch's sub-items
                        // appear, in the branch section below.
                        if (Filters.BranchId == 0)
                        {
                            SubItems = Data.SubItemAsList(Item.iItemId).Where(SI => 
                            SI.iItemId == Item.iItemId 
                            && SI.iItemBranchId == 0 
                            && SI.iQty > 0 
                            && !SI.bHide).ToList();

                            // With a sub-item filter at most the matching sub-item remains, so no
                            // sort is needed; otherwise sub-items follow iSort.
                            if (Filters.SubItem > 0)
                                SubItems = SubItems.Where(N => N.iSubItemId == Filters.SubItem && !N.bHide).ToList();
                            else
                                SubItems = SubItems.OrderBy(N => (N.iSort)).ToList();
                        }
                        foreach (bxSubItems SubItem in SubItems)
                        {
                            // For non-Hebrew output the secondary name is used, falling back to
                            // the primary name when the secondary one is empty.
                            SubItemLine sil = 
                            new SubItemLine()
                            {
                                ItemId = SubItem.iItemId,
                                SubItemId = SubItem.iSubItemId,
                                Name = Lang == eLang_t.Heb ? SubItem.sName : (String.IsNullOrEmpty(SubItem.sName_1) ? SubItem.sName : SubItem.sName_1),
                                Dorm = (byte)(SubItem.bDorm ? 1 : 0),
                                Qty = SubItem.iQty
                            };
                            Lines = sil;
                            // Vacancies start at capacity and go down per reservation line;
                            // nothing here clamps the count at zero.
                            int Vacs = SubItem.iQty;
                            List<bxReservations> SubItemReservations = DailyReservations.Where(R => R.iSubItemId == SubItem.iSubItemId).ToList();
                            Dictionary<int, int> Dic = new Dictionary<int, int>();
                            foreach (bxReservations Reservation in SubItemReservations)
                            {
                                // A reservation line without a positive order id takes one unit of
                                // capacity and produces no row.
                                if (Reservation.iOrderId <= 0)
                                {
                                    Vacs--;
                                    continue;
                                }

                                // Dorm or bed-managed sub-items count people: a capacity of 10
                                // with a line of 2 adults and 1 child leaves 7. Only lines of type
                                // Reservation reduce the count, but lines of other types still
                                // produce rows.
                                if (SubItem.bDorm || SubItem.bMngByBed)
                                {
                                    short Adults = Reservation.iAdults;
                                    short Childs = Reservation.iChilds;
                                    if (Reservation.iLineType == (Int16)eOrderLineType_t.Reservation)
                                        Vacs -= (short)(Adults + Childs);
                                }
                                else
                                {
                                    if (Reservation.iLineType == (Int16)eOrderLineType_t.Reservation)
                                        Vacs--;
                                }
                                // Fetches the order header for the line; its client, agent, mode,
                                // flags and remarks feed the row built below.
                                bxOrders InvoiceHeader = Data.ResHeader(Reservation.iItemId, Reservation.iOrderId, Reservation.iLineType);
                                bxClientLight Client = Data.ClientLight(ClientsItemId(Reservation.iItemId), InvoiceHeader.iClientId);
                                string ClientName = this.ClientName(Reservation.iItemId, InvoiceHeader.iClientId, Reservation.iClientId, InvoiceHeader.iResMode == 0);
                                // Gives the position of Day within this line's stay; CheckinOut
                                // lists the codes.
                                short CO = CheckinOut(Reservation, Day);
                                // The coupon flag counts only for lines outside a package.
                                // ToCouponRecieved supplies the received flag, and ToCoupons may
                                // then adjust both flags or clear them for discount coupons.
                                Tuple<byte, byte> Coupons = ToCoupons(Reservation.iItemId, Reservation.iOrderId, Reservation.iLineType, Reservation.iLineId, (byte)(Reservation.bCoupon && Reservation.iPackageId == 0 ? 1 : 0), ToCouponRecieved((Reservation.bCoupon && Reservation.iPackageId == 0), Reservation.iItemId, Reservation.iLineId));
                                // ToPaid can return 3, and Paid then turns that into 0 or 1 using
                                // the order's active add lines.
                                byte PaidStatus = ToPaid(InvoiceHeader, Reservation, Reservation.iItemId, Reservation.iLineId);
                                PaidStatus = Paid(InvoiceHeader, PaidStatus, Data.Adds(Reservation.iItemId, Reservation.iOrderId, Reservation.iLineType), Reservation.iItemId, Reservation.iLineId, Reservation.iResLineId);
                                byte Groups = 1;
                                byte Group = 0;
                                // For orders in mode 0, only the first line of the order in this
                                // sub-item gets a row, and that row carries the count. Vacancies
                                // have already been reduced for every line, including the skipped
                                // ones. Example: an order with three lines here and one line in
                                // another sub-item gives one row here with Groups 3 and Group 1.
                                if (InvoiceHeader.iResMode == 0)
                                {
                                    if (Dic.ContainsKey(Reservation.iOrderId))
                                        continue;
                                    Dic[Reservation.iOrderId] = Reservation.iOrderId;
                                    List<bxReservations> GroupD = SubItemReservations.Where(D => D.iOrderId == Reservation.iOrderId).ToList();
                                    // Group is 1 when the order has more than one line anywhere in
                                    // the day's reservations, not only in this sub-item.
                                    Group = (byte)(DailyReservations.Where(D => D.iOrderId == Reservation.iOrderId).ToList().Count > 1 ? 1 : 0);
                                    Groups = (byte)GroupD.Count;
                                }

                                // The agent name is looked up through the agent record's client
                                // id; with no agent it is empty. Night counts from the order's
                                // start date, while Nights spans this line's own dates. ClientId
                                // falls back to the order's client when the light client record
                                // has no positive id.
                                Lines =
                                    new ResLine()
                                    {
                                        ItemId = Reservation.iItemId,
                                        LineType = Reservation.iLineType,
                                        OrderId = Reservation.iOrderId,
                                        CheckinOut = CO,
                                        RoomStatus = RoomStatus(Reservation.iRoomStatus, Reservation.iFlag),
                                        Agent = InvoiceHeader.iAgentId,
                                        AgentName = InvoiceHeader.iAgentId > 0 
                                            ? Data.ClientLight(ClientsItemId(Reservation.iItemId), Data.Agent(ClientsItemId(Reservation.iItemId), InvoiceHeader.iAgentId).iClientId).sFullName 
                                            : "",
                                        Coupon = Coupons.Item1,
                                        CouponRecieved = Coupons.Item2,
                                        Name = ClientName,
                                        OTH_HU = InvoiceHeader.iOTH_HU,
                                        Nights = ToNights(Reservation.dtStart, Reservation.dtEnd),
                                        Night = ToNight(InvoiceHeader.dtStart.Date),
                                        RoomName = ToRoomName(SubItem.iItemId, Reservation.iRoomId),
                                        ResLineId = Reservation.iResLineId,
                                        LineId = Reservation.iLineId,
                                        Remark = ToRemark(CO, InvoiceHeader.sRemark, InvoiceHeader.sPrivateRemark, Reservation.sRemark),
                                        ClientId = Client.iClientId > 0 ? Client.iClientId : InvoiceHeader.iClientId,
                                        ResMode = (byte)InvoiceHeader.iResMode,
                                        Flag = InvoiceHeader.iFlag,
                                        Paid = PaidStatus,
                                        InvoiceStatus = InvoiceStatus(Reservation.bPaid, (byte)Reservation.iLineType),
                                        RoomId = Reservation.iRoomId,
                                        Groups = Groups,
                                        Group = Group
                                    };
                                
                            }
                            // Totals roll up to the item row: sub-items with Qty 10 and Vacs 7 and
                            // with Qty 5 and Vacs 5 leave the item row at Qty 15 and Vacs 12.
                            sil.Vacs = (Int16)Vacs;
                            il.Qty += SubItem.iQty;
                            il.Vacs += sil.Vacs;
                        }
                        #endregion

                        #region Branches
                        // A null branch list is treated as no branches; a branch filter keeps only
                        // the matching branch.
                        List<bxItemBranchx> Branches = Data.Branches(Item.iItemId);
                        if (Branches == null)
                            Branches = new List<bxItemBranchx>();
                        if (Filters.BranchId > 0)
                            Branches = Branches.Where(B => B.iItemBranchId == Filters.BranchId).ToList();

                        foreach (bxItemBranchx Branch in Branches)
                        {
                            // Branch sub-items are sorted by iSort here already, so the re-sort in
                            // the else branch below keeps the same order.
                            List<bxSubItems> BranchSubItems = Data.SubItemAsList(Item.iItemId).Where(SI => SI.iItemId == Item.iItemId && SI.iItemBranchId == Branch.iItemBranchId && SI.iQty > 0 && !SI.bHide).OrderBy(SI => SI.iSort).ToList();
                            // Hidden sub-items were already removed by the query above, so the
                            // sub-item filter needs no hide check.
                            if (Filters.SubItem > 0)
                                BranchSubItems = BranchSubItems.Where(BS => BS.iSubItemId == Filters.SubItem).ToList();
                            else
                                BranchSubItems = BranchSubItems.OrderBy(BSI => BSI.iSort).ToList();
                            for (int i = 0; i < BranchSubItems.Count; i++)
                            {
                                // The branch header row is emitted just before the branch's first
                                // sub-item, so a branch with no listed sub-items gets no header.
                                if (i == 0)
                                {
                                    Lines = new BranchLine() { BranchId = Branch.iItemBranchId, Name = Branch.sName };
                                }
                                bxSubItems SubItem = BranchSubItems[i];
                                // Unlike the non-branch case, the non-Hebrew name here is taken
                                // from sName_1 with no fallback to sName.
                                SubItemLine sil = 
                                new SubItemLine()
                                {
                                    ItemId = SubItem.iItemId,
                                    SubItemId = SubItem.iSubItemId,
                                    Name = Lang == eLang_t.Heb ? SubItem.sName : SubItem.sName_1,
                                    Dorm = (Byte)(SubItem.bDorm ? 1 : 0),
                                    Qty = SubItem.iQty
                                };
                                Lines = sil;
                                // Vacancy counting, grouping by order and row building follow the
                                // same rules as for non-branch sub-items above.
                                int Vacs = SubItem.iQty;
                                List<bxReservations> SubItemReservations = DailyReservations.Where(R => R.iSubItemId == SubItem.iSubItemId).ToList();
                                Dictionary<int, int> Dic = new Dictionary<int, int>();
                                foreach (bxReservations Reservation in SubItemReservations)
                                {
                                    if (Reservation.iOrderId <= 0)
                                    {
                                        Vacs--;
                                        continue;
                                    }
                                    if (SubItem.bDorm || SubItem.bMngByBed)
                                    {
                                        short Adults = Reservation.iAdults;
                                        short Childs = Reservation.iChilds;
                                        if (Reservation.iLineType == (Int16)eOrderLineType_t.Reservation)
                                            Vacs -= (Int16)(Adults + Childs);
                                    }
                                    else
                                    {
                                        if (Reservation.iLineType == (Int16)eOrderLineType_t.Reservation)
                                            Vacs--;
                                    }
                                    bxOrders InvoiceHeader = Data.ResHeader(Reservation.iItemId, Reservation.iOrderId, Reservation.iLineType);
                                    bxClientLight Client = Data.ClientLight(ClientsItemId(Reservation.iItemId), InvoiceHeader.iClientId);
                                    string ClientName = this.ClientName(ClientsItemId(Reservation.iItemId), InvoiceHeader.iClientId, Reservation.iClientId, InvoiceHeader.iResMode == 0);
                                    short CO = CheckinOut(Reservation, Day);
                                    Tuple<byte, byte> Coupons = ToCoupons(Reservation.iItemId, Reservation.iOrderId, Reservation.iLineType, Reservation.iLineId, (byte)(Reservation.bCoupon && Reservation.iPackageId == 0 ? 1 : 0), ToCouponRecieved((Reservation.bCoupon && Reservation.iPackageId == 0), Reservation.iItemId, Reservation.iLineId));
                                    byte PaidStatus = ToPaid(InvoiceHeader, Reservation, Reservation.iItemId, Reservation.iLineId);
                                    PaidStatus = Paid(InvoiceHeader, PaidStatus, Data.Adds(Reservation.iItemId, Reservation.iOrderId, Reservation.iLineType), Reservation.iItemId, Reservation.iLineId, Reservation.iResLineId);
                                    byte Groups = 1;
                                    byte Group = 0;
                                    if (InvoiceHeader.iResMode == 0)
                                    {
                                        if (Dic.ContainsKey(Reservation.iOrderId))
                                            continue;
                                        Dic[Reservation.iOrderId] = Reservation.iOrderId;
                                        List<bxReservations> GroupD = SubItemReservations.Where(D => D.iOrderId == Reservation.iOrderId).ToList();
                                        Group = (byte)(DailyReservations.Where(D => D.iOrderId == Reservation.iOrderId).ToList().Count > 1 ? 1 : 0);
                                        Groups = (byte)GroupD.Count;
                                    }

                                    // ToNight takes the Date of the full start value passed here,
                                    // so Night matches the non-branch case.
                                    Lines =
                                        new ResLine()
                                            {
                                                ItemId = Reservation.iItemId,
                                                LineType = Reservation.iLineType,
                                                OrderId = Reservation.iOrderId,
                                                CheckinOut = CO,
                                                RoomStatus = RoomStatus(Reservation.iRoomStatus, Reservation.iFlag),
                                                Agent = InvoiceHeader.iAgentId,
                                                AgentName = InvoiceHeader.iAgentId > 0 ? Data.ClientLight(ClientsItemId(Reservation.iItemId), Data.Agent(ClientsItemId(Reservation.iItemId), InvoiceHeader.iAgentId).iClientId).sFullName : "",
                                                Coupon = Coupons.Item1,
                                                CouponRecieved = Coupons.Item2,
                                                Name = ClientName,
                                                OTH_HU = InvoiceHeader.iOTH_HU,
                                                Nights = ToNights(Reservation.dtStart, Reservation.dtEnd),
                                                Night = ToNight(InvoiceHeader.dtStart),
                                                RoomName = ToRoomName(SubItem.iItemId, Reservation.iRoomId),
                                                ResLineId = Reservation.iResLineId,
                                                LineId = Reservation.iLineId,
                                                Remark = ToRemark(CO, InvoiceHeader.sRemark, InvoiceHeader.sPrivateRemark, Reservation.sRemark),
                                                ClientId = Client.iClientId > 0 ? Client.iClientId : InvoiceHeader.iClientId,
                                                ResMode = (byte)InvoiceHeader.iResMode,
                                                Flag = InvoiceHeader.iFlag,
                                                Paid = PaidStatus,
                                                InvoiceStatus = InvoiceStatus(Reservation.bPaid, (byte)Reservation.iLineType),
                                                RoomId = Reservation.iRoomId,
                                                Groups = Groups,
                                                Group = Group
                                            };
                                }
                                // Branch sub-item totals roll into the same item row as the
                                // non-branch ones.
                                sil.Vacs = (Int16)Vacs;
                                il.Qty += SubItem.iQty;
                                il.Vacs += sil.Vacs;
                            }
                        }
                        #endregion

                        #region No likat
                        // Orders without a room line are shown only when no branch filter is set.
                        // They sit under a pseudo sub-item row with id 999999 and a translated
                        // caption; that row has no Qty or Vacs and adds nothing to the item
                        // totals.
                        if (Filters.BranchId == 0)
                        {
                            Lines =
                            new SubItemLine()
                            {
                                SubItemId = 999999,
                                Name = Data.Translate("ResWithNoLina", Lang),
                                Dorm = 0,
                                ItemId = Item.iItemId
                            };
                            // Fetches the order headers for the item on the day; null is treated
                            // as none.
                            List<bxOrders> InvoiceHeaders = Data.ResHeader(Item.iItemId, Day.Date);
                            if (InvoiceHeaders == null)
                                InvoiceHeaders = new List<bxOrders>();
                            // Only orders with status 1 and mode 7 qualify, taken in ascending
                            // order id.
                            foreach (bxOrders InvoiceHeader in InvoiceHeaders.Where(AO => AO.iStatus == 1 && AO.iResMode == 7).OrderBy(AO => AO.iOrderId))
                            {
                                // An order gets a row only if it has at least one add line with
                                // status 1.
                                List<bxAdds> Adds = Data.Adds(InvoiceHeader.iItemId, InvoiceHeader.iOrderId, InvoiceHeader.iLineType);
                                if (Adds == null)
                                    continue;
                                Adds = Adds.Where(OA => OA.iLineStatus == 1).ToList();
                                if (Adds.Count == 0)
                                    continue;
                                // Both coupon flags come from the first group, or are 0 when the
                                // grouping leaves no group. The received flag is forced to 0 when
                                // there is no coupon.
                                List<xAdds> Adds_ = AddsAsGropup(Adds);
                                byte Coupon = (byte)(Adds_.Count == 0 ? 0 : Adds_[0].bCoupon ? 1 : 0);
                                byte CouponRecieved = (byte)(Adds_.Count == 0 ? 0 : Adds_[0].bCouponRecieved ? 1 : 0);
                                if (Coupon == 0)
                                    CouponRecieved = 0;
                                // Uses the order-level ToPaid, where the prepayment bit or a zero
                                // price counts as paid.
                                byte Paid = (byte) ToPaid(InvoiceHeader, Coupon == 1);

                                // Fixed markers set these rows apart: NoRoom 1, CheckinOut 9 and
                                // ResMode 99. They have zero nights and carry the reservation line
                                // id of the first active add.
                                Lines =
                                new ResLine()
                                {
                                    NoRoom = 1,
                                    ItemId = InvoiceHeader.iItemId,
                                    LineType = InvoiceHeader.iLineType,
                                    OrderId = InvoiceHeader.iOrderId,
                                    CheckinOut = 9, 
                                    Agent = InvoiceHeader.iAgentId,
                                    AgentName = InvoiceHeader.iAgentId > 0 ? Data.ClientLight(ClientsItemId(InvoiceHeader.iItemId), Data.Agent(ClientsItemId(InvoiceHeader.iItemId), InvoiceHeader.iAgentId).iClientId).sFullName : "",
                                    Name = Data.ClientLight(ClientsItemId(InvoiceHeader.iItemId), InvoiceHeader.iClientId).sFullName,
                                    OTH_HU = InvoiceHeader.iOTH_HU,
                                    Nights = 0,
                                    Night = 0,
                                    ResLineId = Adds[0].iReservationLineId,
                                    LineId = 0,
                                    Coupon = Coupon,
                                    CouponRecieved = CouponRecieved,
                                    ClientId = InvoiceHeader.iClientId,
                                    ResMode = 99,
                                    Flag = InvoiceHeader.iFlag,
                                    Paid = Paid,
                                    InvoiceStatus = InvoiceStatus(InvoiceHeader.bPaid, (byte)InvoiceHeader.iLineType),
                                    RoomStatus = InvoiceHeader.iRoomStatus
                                };
                            }
                            #endregion
                        }
                    }
                }
                // Returns the cached list; when no item matched, it holds no lines.
                return _List;
            }
        }

        /// <summary>
        /// Codes are checked in this order: 3 when the end date is before the start date, 2 when
        /// Day is both start and end, -1 on the start day, 1 on the end day, -2 on the day after
        /// the end, and 0 otherwise. A stay from the 10th to the 12th gives -1, 0, 1 and then -2 on
        /// the 13th. Only dates are compared, and the Day parameter hides the property.
        /// </summary>
        protected Int16 CheckinOut(bxReservations Reservation, DateTime Day)
        {
            if (Reservation.dtEnd.Date < Reservation.dtStart.Date)
                return 3;
            if (Day.Date == Reservation.dtEnd.Date && Day.Date == Reservation.dtStart.Date)
                return 2;
            if (Day.Date == Reservation.dtStart.Date)
                return -1;
            if (Day.Date == Reservation.dtEnd.Date)
                return 1;
            if (Day.AddDays(-1).Date == Reservation.dtEnd.Date)
                return -2;
            return 0;
        }

        /// <summary>
        /// Write-only property whose setter appends to _List; it relies on _List existing, so it is
        /// used only inside the List getter after creation.
        /// </summary>
        protected CalendarLine Lines
        {
            set
            {
                _List.Lines.Add(value);
            }
        }

        /// <summary>
        /// Remarks appear only on the start day (codes -1 and 2); other days get an empty string.
        /// Non-empty parts are joined with newlines in the order: order remark, private remark,
        /// room remark. When the first part is empty the result starts with a newline, so a lone
        /// private remark "P" gives "\nP".
        /// </summary>
        public static string ToRemark(Int16 CheckinOut, string Remark, string PrivateRemark, string RoomRemark)
        {
            if (CheckinOut == -1 || CheckinOut == 2)
            {
                string ToReturn = string.Empty;
                if (!string.IsNullOrEmpty(Remark))
                    ToReturn = Remark;
                if (!string.IsNullOrEmpty(PrivateRemark))
                    ToReturn = string.Format("{0}\n{1}", ToReturn, PrivateRemark);
                if (!string.IsNullOrEmpty(RoomRemark))
                    ToReturn = string.Format("{0}\n{1}", ToReturn, RoomRemark);
                return ToReturn;
            }
            return string.Empty;
        }

        /// <summary>
        /// Order-level status is 1 when the prepayment bit of iFlag is set or the price is zero,
        /// and otherwise follows bPaid. The mask is 2 raised to the PrePayment enum value, a single
        /// bit. The Coupon argument does not affect the result.
        /// </summary>
        protected byte ToPaid(bxOrders Order, bool Coupon)
        {
            if ((Order.iFlag & (short)Math.Pow(2, (short)eOrderFlag.PrePayment)) > 0)
                return 1;
            if (Order.cPrice == 0)
                return 1;
            return (byte)(Order.bPaid ? 1 : 0);
        }

        /// <summary>
        /// Line-level status is 0, 1 or 3, checked in order. The prepayment bit, a positive OTH_HU,
        /// or a coupon on a paid order gives 1. A coupon whose first qualifying coupon line is
        /// received gives 3. A non-coupon zero-price line gives 1 if paid and 3 if not. Otherwise
        /// the line's bPaid decides, and Paid later resolves any 3.
        /// </summary>
        protected byte ToPaid(bxOrders Order, bxReservations Reservation, Int16 ItemId, int LineId)
        {
            if ((Order.iFlag & (Int16)Math.Pow(2, (Int16)eOrderFlag.PrePayment)) > 0)
                return (Byte)1;
            if (Order.iOTH_HU > 0)
                return (Byte)1;
            if (Reservation.bCoupon && Order.bPaid)
                return (Byte)1;
            if (Reservation.bCoupon)
            {
                // Coupon detail lines qualify when they have a positive value or line id 0, and
                // only the first qualifying line is checked for receipt.
                List<bxResLinesLines> L = Data.ResLinesLines(ItemId, LineId, (Int16)eResLinesLines_LineType_t.Coupon).Where(R => R.iValue > 0 || R.iLineId == 0).ToList();
                if (L.Count > 0 && L[0].bCouponRecieved)
                    return (Byte)3;
            }
            if (!Reservation.bCoupon && Reservation.cPrice == (decimal)0 && Reservation.bPaid)
                return (Byte)1;
            if (!Reservation.bCoupon && Reservation.cPrice == (decimal)0)
                return (Byte)3;
            return (Byte)(Reservation.bPaid ? 1 : 0);
        }
        /// <summary>
        /// Status 3 becomes 0 when the order has an active add (status 1) for this item whose
        /// reservation line id equals LineId, and 1 otherwise. A row with ResLineId 0 showing 1
        /// then drops to 0 if the order is unpaid with a positive price. Example: 3 with no
        /// matching adds gives 1, and with an unpaid order priced 100 the result becomes 0.
        /// </summary>
        protected byte Paid(bxOrders Order, byte Paid, List<bxAdds> Adds, Int16 ItemId, int LineId, int ResLineId)
        {
            if (Paid == 3)
            {
                if (Adds == null)
                    Adds = new List<bxAdds>();
                Adds = Adds.Where(D => D.iItemId == ItemId && D.iReservationLineId == LineId && D.iLineStatus == 1).ToList();
                if (Adds.Count > 0)
                    Paid = 0;
                else
                    Paid = 1;
            }
            if (ResLineId == 0 && Paid == 1 && !Order.bPaid && Order.cPrice > 0)
                Paid = 0;
            return Paid;
        }
        /// <summary>
        /// Returns 99 only for a paid line of type 0; every other combination gives 1.
        /// </summary>
        protected short InvoiceStatus(bool Paid, byte LineType)
        {
            if (!Paid)
                return 1;
            if (LineType == 0)
                return 99;
            return 1;
        }

        /// <summary>
        /// Passes 1 through and maps any other value to 0; Adds plays no part in the result.
        /// </summary>
        private byte Coupon(byte Coupon, List<bxAddsMnged> Adds)
        {
            if (Coupon == (Byte)1)
                return Coupon;
            return 0;
        }
        /// <summary>
        /// Returns 1 when the line is a coupon and any coupon detail line with a positive value or
        /// line id 0 is marked received, and 0 otherwise.
        /// </summary>
        protected byte ToCouponRecieved(bool Coupon, Int16 ItemId, int LineId)
        {
            if (!Coupon)
                return 0;
            return (byte)(Data.ResLinesLines(ItemId, LineId, (Int16)eResLinesLines_LineType_t.Coupon).Where(R => (R.iValue > 0 || R.iLineId == 0) && R.bCouponRecieved).ToList().Count > 0 ? 1 : 0);
        }

        /// <summary>
        /// The Reservation parameter receives the reservation's line id from the callers. When the
        /// resolved pair has the coupon flag set, the first coupon detail line's iValue is read as
        /// a coupon type id. If that type is a discount coupon the result is (0, 0); with no coupon
        /// lines the pair stands.
        /// </summary>
        protected Tuple<byte, byte> ToCoupons(Int16 ItemId, int OrderId, Int16 LineType, int Reservation, byte Coupon, byte CouponRecieved)
        {
            Tuple<byte, byte> T = ToCoupoAndCouponRecieved(ItemId, OrderId, LineType, Reservation, Coupon, CouponRecieved);
            if (T.Item1 == 1)
            {
                List<bxResLinesLines> CouponLines = Data.ResLinesLines(ItemId, Reservation, (Int16)eResLinesLines_LineType_t.Coupon);
                if (CouponLines.Count == 0)
                    return T;
                if (DiscountCoupon(ItemId, (Int16)CouponLines[0].iValue))
                    return new Tuple<byte, byte>(0, 0);
                
            }
            return T;
        }

        /// <summary>
        /// True only when the coupon type exists and has the DiscountCoupon flag bit set; a missing
        /// type counts as not a discount coupon.
        /// </summary>
        protected bool DiscountCoupon(Int16 ItemId, Int16 CouponId)
        {
            bxCouponTypes CT = Data.CouponType(ItemId, CouponId);
            if (CT == null)
                return false;
            if ((CT.iFlag & Convert.ToInt32(eCouponType_Flag_t.DiscountCoupon)) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// A coupon that is not yet received is returned unchanged without reading adds. Otherwise
        /// the active adds for this reservation line are grouped, and the first group decides: no
        /// coupon there keeps the input pair, and a coupon not received gives (1, 0). A received
        /// coupon gives (1, 1) when the input had no coupon, else (1, input received). With no
        /// active adds the input pair is returned.
        /// </summary>
        protected Tuple<byte, byte> ToCoupoAndCouponRecieved(Int16 ItemId, int OrderId, Int16 LineType, int Reservation, byte Coupon, byte CouponRecieved)
        {
            if (CouponRecieved == 0 && Coupon == 1)
                return new Tuple<byte, byte>(Coupon, CouponRecieved);

            List<bxAdds> Adds = Data.Adds(ItemId, OrderId, LineType);
            if (Adds == null)
                Adds = new List<bxAdds>();
            Adds = Adds.Where(A => A.iReservationLineId == Reservation && A.iLineStatus == 1).ToList();

            if (Adds.Count == 0)
                return new Tuple<byte,byte>(Coupon, CouponRecieved);
            List<xAdds> Adds_ = AddsAsGropup(Adds);
            if (Adds_.Count > 0 && !Adds_[0].bCoupon)
                return new Tuple<byte, byte>(Coupon, CouponRecieved);
            if (Adds_.Count > 0 && !Adds_[0].bCouponRecieved)
                return new Tuple<byte, byte>(1, 0);
            if (Coupon == 0)
                return new Tuple<byte, byte>(1, 1);
            return new Tuple<byte,byte>(1, CouponRecieved);
        }

        /// <summary>
        /// A status of 0 with bit value 4 set in the flag is reported as 5; every other status
        /// passes through unchanged.
        /// </summary>
        protected short RoomStatus(Int16 Status, int Flag)
        {
            if (Status == 0 && (Flag & 4) > 0)
                return 5;
            return Status;
        }
        /// <summary>
        /// Gives the 1-based index of Day within a stay starting at Start: a start on the 10th with
        /// Day on the 12th gives 3.
        /// </summary>
        protected Int16 ToNight(DateTime Start)
        {
            return (Int16)((Day.Date - Start.Date).TotalDays + 1);
        }

        /// <summary>
        /// Counts both end dates inclusively: the 10th to the 12th gives 3, and a same-day line
        /// gives 1.
        /// </summary>
        protected Int16 ToNights(DateTime Start, DateTime End)
        {
            return (Int16)((End.Date - Start.Date).TotalDays + 1);
        }

        /// <summary>
        /// Room ids of zero or less have no name; otherwise the name comes from the cached room
        /// record.
        /// </summary>
        protected string ToRoomName(Int16 ItemId, Int16 RoomId)
        {
            if (RoomId <= 0)
                return string.Empty;
            EldeTro.Cache.bxtblSIRoomsNames R = Data.RoomName(ItemId, RoomId);
            return R.sRoomName;
        }
        

        /// <summary>
        /// Starts with the order client's name and appends "/" plus the reservation client's name,
        /// as in "A/B". That happens only when the reservation client is set, differs from the
        /// order client, has a name, and the order is not in group mode. List passes IsGroup as
        /// iResMode == 0.
        /// </summary>
        protected string ClientName(Int16 ItemId, int OrderClient, int ReservationClient, bool IsGroup)
        {
            bxClientLight C = Data.ClientLight(ClientsItemId(ItemId), OrderClient);
            string Name = C.sFullName;
            if (!(ReservationClient <= 0 || ReservationClient == OrderClient) && !IsGroup)
            {
                C = Data.ClientLight(ClientsItemId(ItemId), ReservationClient);
                if (!string.IsNullOrEmpty(C.sFullName))
                    Name = string.Format("{0}/{1}", Name, C.sFullName);
            }
            return Name;
        }

        /// <summary>
        /// Keeps package headers and lines outside any package, grouped by order id. bCoupon is
        /// true when any line is a coupon and any line is not a discount coupon, not necessarily
        /// the same line. bCouponRecieved is true when every non-discount coupon line is received,
        /// including when there are none: with two such lines and one received, 2 differs from 1,
        /// giving false.
        /// </summary>
        protected List<xAdds> AddsAsGropup(List<bxAdds> Adds)
        {
            return Adds.Where(A => A.bIsPackageHeader || (!A.bIsPackageHeader && A.iPackageId == 0)).GroupBy(A => new { A.iOrderId }).Select(G => new xAdds
           {
               bCoupon = G.Max(T => T.bCoupon) && !G.Min(T=>DiscountCoupon(T.iItemId,T.iCouponId)),
               bCouponRecieved =
               G.Count() - G.Sum(T=>(T.bCoupon && !DiscountCoupon(T.iItemId,T.iCouponId))?0:1) == 
               G.Sum(T=>(T.bCoupon && !DiscountCoupon(T.iItemId,T.iCouponId) && T.bCouponRecieved)?1:0),
           }).ToList();
        }

        /// <summary>
        /// Loaded once: the item's reservations for Day, or in head-office mode the union of every
        /// child's reservations for Day. Union drops entries that are equal under the type's
        /// default equality. Sorting by order id keeps the lines of one order next to each other,
        /// and rows follow that order.
        /// </summary>
        protected virtual List<bxReservations> DailyReservations
        {
            get
            {
                if (_DailyReservations == null)
                {
                    if (!HeadOffice)
                        _DailyReservations = Data.Reservations(ItemId, Day, Day);
                    else
                    {
                        _DailyReservations = new List<bxReservations>();
                        foreach (bxItemx Son in Data.Item(ItemId).Sons.Values.ToList())
                        {
                            _DailyReservations = _DailyReservations.Union(Data.Reservations(Son.iItemId, Day, Day).ToList()).ToList();
                        }
                    }
                    _DailyReservations = _DailyReservations.OrderBy(D => D.iOrderId).ToList();
                }
                return _DailyReservations;
            }
        }

        /// <summary>
        /// Looks up and remembers the client-item id for an item, so every later row for the same
        /// item reuses the stored value.
        /// </summary>
        protected short ClientsItemId(Int16 ItemId)
        {
            if (!_ClientsItemIds.ContainsKey(ItemId))
            {
                _ClientsItemIds[ItemId] = Data.WhoAmI(ItemId).iClientsItemId;
            }
            return _ClientsItemIds[ItemId];
        }
    }
}
