/*
 * Validates an order upsert request with two independent checkers. Each returns an
 * UpsertOrderResponse with Ok false at the first problem found, or Ok true otherwise. Packages
 * rejects a package header extra that has no lines, or that has a line with ExtraId 0.
 * ValidCoupons first gathers the coupon numbers used in rooms, room extras, order extras and their
 * nested extras, rejecting repeats unless an item parameter allows them. It then checks each
 * gathered coupon for use in other orders and, for coupons whose type sets bMyCoupon, compares its
 * validity end with the check-in date. Both read Request and use Model for translations and data
 * lookups.
 */
using TorteLin.External.Services;
using RalteRia.Data.Entity;
using RalteRia.Data.Request;
using RalteRia.Data.Response;
using System;
using System.Linq;

namespace GalvaRix.Order
{
    public class Packages
    {
        public UpsertOrderRequest Request { get; set; }
        public EzApi.Iface.IPreUpsertModel Model { get; set; }

        public UpsertOrderResponse Check()
        {
            // Room extras are checked only when ReservationMode is non-zero, while order-level
            // extras are checked in every mode.
            if (Request.Order.ReservationMode != 0)
            {
                foreach (OrderRoom R in Request.Order.Rooms)
                    if (R.Extras != null)
                    {
                        UpsertOrderResponse o = HasExtras(R.Extras);
                        if (!o.Ok)
                            return o;
                    }
            }
            if (Request.Order.Extras != null)
            {
                UpsertOrderResponse o = HasExtras(Request.Order.Extras);
                if (!o.Ok)
                    return o;
            }
            return new UpsertOrderResponse() { Ok = true };
        }

        private UpsertOrderResponse HasExtras(System.Collections.Generic.List<Extra> Extras)
        {
            // search for packages
            foreach (Extra E in Extras)
            {
                // Only extras with a positive ExtraId that are marked as package headers are
                // inspected. A header with a null or empty Extras list, or with any line whose
                // ExtraId is 0, fails with error 33 and a message built from three translated
                // words.
                if (E.ExtraId > 0 && E.IsPackageHeader)
                {
                    if (E.Extras == null || E.Extras.Count == 0 ||
                        E.Extras.Where(X => X.ExtraId == 0).ToList().Count > 0)
                    {
                        return new UpsertOrderResponse()
                        {
                            Ok = false,
                            Error = 33,
                            Message = $"{this.Model.Translate("Package", Request.Lang)} {this.Model.Translate("without", Request.Lang)} {this.Model.Translate("PackageLines", Request.Lang)}"
                        };
                    }
                }
            }
            return new UpsertOrderResponse() { Ok = true };
        }
    }

    public class ValidCoupons
    {
        public UpsertOrderRequest Request { get; set; }
        public EzApi.Iface.IPreUpsertModel Model { get; set; }

        public UpsertOrderResponse Check()
        {
            // Collects each distinct tracked coupon number in request order: room coupons, then
            // room extras with their sub-extras, then order extras with theirs. Duplicated adds to
            // this list, and the second phase walks it.
            System.Collections.Generic.List<RoomCoupon> UsedCoupons = new System.Collections.Generic.List<RoomCoupon>();

            if (Request.Order.Rooms != null)
            {
                foreach (OrderRoom R in Request.Order.Rooms)
                {
                    if (R.Coupons != null)
                        foreach (RoomCoupon C in R.Coupons)
                        {
                            var t = Duplicated(C.CouponNo, C.CouponId, UsedCoupons);
                            UsedCoupons = t.Item2;

                            // A repeated number fails the request with message 180 unless the item
                            // allows reuse on the same order. When reuse is allowed, the repeat is
                            // passed over and not added a second time.
                            if (t.Item1)
                                if (!AllowReUseOfCouponNoOnSameRes)
                                    return new UpsertOrderResponse()
                                    {
                                        Ok = false,
                                        Message = this.Model.Translate(180, Request.Lang)
                                    };
                        }
                    // Extras coupons
                    if (R.Extras != null)
                        foreach (Extra E in R.Extras)
                        {
                            var t = Duplicated(E.CouponNo, E.CouponId, UsedCoupons);
                            UsedCoupons = t.Item2;

                            if (t.Item1)
                                if (!AllowReUseOfCouponNoOnSameRes)
                                    return new UpsertOrderResponse()
                                    {
                                        Ok = false,
                                        Message = this.Model.Translate(180, Request.Lang)
                                    };
                            // Extras coupons
                            if (E.Extras != null)
                                foreach (Extra EE in E.Extras)
                                {
                                    t = Duplicated(EE.CouponNo, EE.CouponId, UsedCoupons);
                                    UsedCoupons = t.Item2;

                                    if (t.Item1)
                                        if (!AllowReUseOfCouponNoOnSameRes)
                                            return new UpsertOrderResponse()
                                            {
                                                Ok = false,
                                                Message = this.Model.Translate(180, Request.Lang)
                                            };
                                }
                        }
                }
            }
            // Order Extras coupons
            if (Request.Order.Extras != null)
                foreach (Extra E in Request.Order.Extras)
                {
                    var t = Duplicated(E.CouponNo, E.CouponId, UsedCoupons);
                    UsedCoupons = t.Item2;

                    if (t.Item1)
                        if (!AllowReUseOfCouponNoOnSameRes)
                            return new UpsertOrderResponse()
                            {
                                Ok = false,
                                Message = this.Model.Translate(180, Request.Lang)
                            };
                    // Extras coupons
                    if (E.Extras != null)
                        foreach (Extra EE in E.Extras)
                        {
                            t = Duplicated(EE.CouponNo, EE.CouponId, UsedCoupons);
                            UsedCoupons = t.Item2;

                            if (t.Item1)
                                if (!AllowReUseOfCouponNoOnSameRes)
                                    return new UpsertOrderResponse()
                                    {
                                        Ok = false,
                                        Message = this.Model.Translate(180, Request.Lang)
                                    };
                        }
                }

            // Second phase, one check set per distinct collected coupon. A positive value from
            // CouponUsed fails the request, and that value replaces @iOrderId in message 181.
            foreach (RoomCoupon U in UsedCoupons)
            {
                int i;
                i = this.Model.CouponUsed(Request.Order.ItemId, Request.Order.OrderId, U.CouponId, U.CouponNo);
                if (i > 0)
                    return new UpsertOrderResponse()
                    {
                        Ok = false,
                        Message = this.Model.Translate(181, Request.Lang).Replace("@iOrderId", i.ToString())
                    };
                // Any coupon-extras row whose iOrderId differs from this order's id also fails
                // with message 181 naming that order.
                foreach (System.Data.DataRow R in this.Model.CouponExtras(Request.Order.ItemId, U.CouponId, U.CouponNo).Tables[0].Rows)
                {
                    i = int.Parse(R["iOrderId"].ToString());
                    if (i != Request.Order.OrderId)
                        return new UpsertOrderResponse()
                        {
                            Ok = false,
                            Message = this.Model.Translate(181, Request.Lang).Replace("@iOrderId", i.ToString())
                        };
                }

                // Only coupons whose type row has bMyCoupon true get the date check. A missing row
                // or an unparsable value counts as false.
                System.Data.DataSet ds = this.Model.CouponType(Request.Order.ItemId, U.CouponId);
                bool _bMyCoupon = false;
                try { _bMyCoupon = bool.Parse(ds.Tables[0].Rows[0]["bMyCoupon"].ToString()); } catch { }
                if (_bMyCoupon)
                {
                    // This default end date, two years before now, remains when a header row is
                    // found but its dtValidEnd cannot be converted.
                    DateTime _dtEnd = EldeTro.dt.Now().AddYears(-2);
                    System.Data.DataSet lines = this.Model.CouponLines(Request.Order.ItemId, U.CouponId, U.CouponNo);
                    // The end date comes first from the first coupon line with series 0 and status
                    // 1. If there is no such line, its date cannot be converted, or it equals the
                    // fixed date compared below, ok stays false and the coupon header is tried
                    // instead.
                    lines.Tables[0].DefaultView.RowFilter = "iSeriesId=0 and iStatus=1";
                    bool ok = false;
                    System.Data.DataTable T = lines.Tables[0].DefaultView.ToTable();
                    if (T.Rows.Count > 0)
                    {
                        try
                        {
                            _dtEnd = Convert.ToDateTime(T.Rows[0]["dtValidEnd"]);
                            ok = true;
                        }
                        catch { }
                        if (_dtEnd.Date == new DateTime(2001, 1, 1))
                            ok = false;
                    }
                    if (!ok)
                    {
                        System.Data.DataSet header = this.Model.CouponHeader(Request.Order.ItemId, U.CouponId);
                        // When the line filter matched no rows, series 0 is used, since the line
                        // filter only admits series 0.
                        header.Tables[0].DefaultView.RowFilter = $"iSeriesId={(T.Rows.Count > 0 ? short.Parse(T.Rows[0]["iSeriesId"].ToString()) : (short)0)} and (bDynamicSeries is null or bDynamicSeries = 0)";
                        System.Data.DataTable H = header.Tables[0].DefaultView.ToTable();
                        if (H.Rows.Count > 0)
                        {
                            ok = true;
                            try
                            {

                                _dtEnd = Convert.ToDateTime(H.Rows[0]["dtValidEnd"].ToString());
                            }
                            catch { }
                        }
                    }
                    // With an end date found, the coupon fails with message 182 when it ends
                    // before check-in; an end on the check-in day passes. Checkin must be exactly
                    // dd/MM/yyyy, or ParseExact throws. With no date from either source, the
                    // coupon fails with message 183.
                    if (ok)
                    {
                        if (_dtEnd < DateTime.ParseExact(Request.Order.Checkin, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture))
                        {
                            return new UpsertOrderResponse()
                            {
                                Ok = false,
                                Message = this.Model.Translate(182, Request.Lang).Replace("@dtValidEnd", _dtEnd.ToShortDateString())
                            };
                        }
                    }
                    else
                    {
                        return new UpsertOrderResponse()
                        {
                            Ok = false,
                            Message = this.Model.Translate(183, Request.Lang)
                        };
                    }
                }
            }

            return new UpsertOrderResponse() { Ok = true };
        }

        /// <summary>
        /// Returns whether CouponNo is already in the list, together with the same list, which is
        /// changed in place. An empty number or a CouponId of 0 is never tracked and never counts
        /// as a repeat.
        /// </summary>
        private Tuple<bool, System.Collections.Generic.List<RoomCoupon>> Duplicated(string CouponNo, Int16 CouponId, System.Collections.Generic.List<RoomCoupon> Coupons)
        {
            if (string.IsNullOrEmpty(CouponNo) || CouponId == 0)
                return new Tuple<bool, System.Collections.Generic.List<RoomCoupon>>(false, Coupons);
            int CompanyId = this.Model.CouponCompany(CouponId);
            // Coupons whose company is 10, 11 or 12 are neither tracked nor flagged, so they also
            // skip every second-phase check in Check.
            if (CompanyId != 11 && CompanyId != 12 && CompanyId != 10)  //  be sure that this is not multy use coupon.
            {
                // Only numbers are compared, so the same CouponNo under another CouponId counts as
                // a repeat. Example: two rooms each use number A1 with a coupon of company 5. The
                // first call adds A1 and returns false, and the second finds A1 and returns true.
                if (Coupons.Select(C => C.CouponNo).ToList().Contains(CouponNo))
                    return new Tuple<bool, System.Collections.Generic.List<RoomCoupon>>(true, Coupons);
                Coupons.Add(new RoomCoupon() { CouponNo = CouponNo, CouponId = CouponId });
            }
            return new Tuple<bool, System.Collections.Generic.List<RoomCoupon>>(false, Coupons);
        }

        private bool? _AllowReUseOfCouponNoOnSameRes;
        /// <summary>
        /// Read once per instance from item parameter bAllowReUseOfCouponNoOnSameRes. Only the
        /// exact string "True", as bool.ToString produces it, enables reuse, so "true", an empty
        /// value or null leaves reuse disabled.
        /// </summary>
        private bool AllowReUseOfCouponNoOnSameRes
        {
            get
            {
                if (!_AllowReUseOfCouponNoOnSameRes.HasValue)
                    _AllowReUseOfCouponNoOnSameRes = this.Model.GetItemParam(Request.Order.ItemId, "bAllowReUseOfCouponNoOnSameRes") == true.ToString();
                return _AllowReUseOfCouponNoOnSameRes.Value;
            }
        }
    }
}
