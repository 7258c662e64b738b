/*
 * Produces coupon rows either as a DataSet (dsGet, invoice numbers decoded from invoice headers)
 * or as typed CRptCoupons_Line objects (Get, invoice field holding the internal key). Both set the
 * decoding flag and call _dsGet, which for an item with sons runs __dsGet per son and appends each
 * later son's rows onto the first son's table by column position. Each __dsGet pass merges room,
 * add-on and cash-register rows, fills company names, sets invoice keys for own coupons, then
 * clears keys of cancelled invoices and writes the invoice number. The helpers share the key
 * range, the company name cache and the header cache, so they must run in the order __dsGet calls
 * them.
 */
using EldeTro;
using EldeTro.Cache;
using System;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix.Reports
{
    /// <summary>
    /// Builds the coupon report for an item and its sons: rooms, add-ons and cash-register sales.
    /// Each row has a coupon company name and an invoice number; rows tied to a cancelled invoice
    /// get key 0. The min/max invoice key range and the invoice header cache live on the instance;
    /// the range only widens, and the cache is loaded again for each item's pass.
    /// </summary>
    public class CRptCoupons
    {
        #region Variables
        private BCDBInterface _DBInterface;
        private short _iItemId;
        private eLang_t _eLang;
        private string _sRptDesc = "";
        /// <summary>
        /// Company names by parent item id and company id joined with "~"; kept across runs on this
        /// instance.
        /// </summary>
        private Dictionary<string, string> _lstClients = new Dictionary<string, string>();
        /// <summary>
        /// Lowest positive invoice internal key seen; 0 means none yet. Widened by
        /// UpdsCouponCompanyName, Upd_Coupon_Fields and Handle_InvoiceId_for_ChainCoupons.
        /// </summary>
        private int _iMinInternalKey;
        private int _iMaxInternalKey;
        /// <summary>
        /// Set by the entry point before each run: true from dsGet, false from Get. It decides
        /// whether _dicIH is bulk loaded and what Upd_InvoiceId writes.
        /// </summary>
        private bool _bWith_Decoding_InvoiceId;
        /// <summary>
        /// Internal key to invoice type and invoice id.
        /// </summary>
        private Dictionary<Int32, Tuple<short, Int32>> __dicIH;
        private Dictionary<short, bxItemx> __Items;
        // Set once a run's table holds the report item's cash-register rows.
        private bool _bCashRegistrAdded;

        #endregion Variables

        /// <summary>
        /// The item id fixes _Items for the instance's lifetime, so later calls must pass this id
        /// or one of its direct sons.
        /// </summary>
        public CRptCoupons(BCDBInterface DBInterface, short iItemId, eLang_t eLang) 
        {
            _DBInterface = DBInterface;
            _iItemId = iItemId;
            _eLang = eLang;
        }
        #region Properties
        /// <summary>
        /// Translated on every read from the RptCoupons key for the constructor's language.
        /// </summary>
        public string sRptDesc
        {
            get
            {
                return _DBInterface.Translate("RptCoupons", _eLang); ;
            }
        }
        public string sRptName
        {
            get
            {
                return "RptCoupons";
            }
        }
        #endregion Properties
        /// <summary>
        /// Maps a null column to 0, "", false or 2001-01-01. A conversion failure returns null; a
        /// failure inside _dsGet is not caught here and reaches the caller.
        /// </summary>
        public List<CRptCoupons_Line> Get(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            _bWith_Decoding_InvoiceId = false;
            DataSet ds = _dsGet(iItemId, dtStart, dtEnd);
            List<CRptCoupons_Line> lst = new List<CRptCoupons_Line>();
            CRptCoupons_Line oL;
            bool bOK = true;
            try
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    oL = new CRptCoupons_Line();
                    oL.iItemId = (dr.IsNull("iItemId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iItemId"])); 
                    oL.sRefType = (dr.IsNull("sRefType") ? "" : Convert.ToString(dr["sRefType"])); 
                    oL.iOrderId = (dr.IsNull("iOrderId") ? 0 : Convert.ToInt32(dr["iOrderId"])); 
                    oL.iClientId = (dr.IsNull("iClientId") ? 0 : Convert.ToInt32(dr["iClientId"])); 
                    oL.iAgentId = (dr.IsNull("iAgentId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iAgentId"])); 
                    oL.dtStart = (dr.IsNull("dtStart") ? Convert.ToDateTime("2001-01-01") : Convert.ToDateTime(dr["dtStart"])); 
                    oL.sSIName = (dr.IsNull("sSIName") ? "" : Convert.ToString(dr["sSIName"])); 
                    oL.cPrice = (dr.IsNull("cPrice") ? Convert.ToDecimal(0) : Convert.ToDecimal(dr["cPrice"]));

                    oL.iCouponItemId = (dr.IsNull("iCouponItemId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iCouponItemId"]));
                    oL.iCouponId = (dr.IsNull("iCouponId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iCouponId"]));
                    oL.sCouponNo = (dr.IsNull("sCouponNo") ? "" : Convert.ToString(dr["sCouponNo"]));
                    oL.sCouponDesc = (dr.IsNull("sCouponDesc") ? "" : Convert.ToString(dr["sCouponDesc"]));
                    oL.bMyCoupon = (dr.IsNull("bMyCoupon") ? false : Convert.ToBoolean(dr["bMyCoupon"]));
                    oL.bCouponRecieved = (dr.IsNull("bCouponRecieved") ? false : Convert.ToBoolean(dr["bCouponRecieved"]));
                    oL.iCouponInvoiceId = (dr.IsNull("iCouponInvoiceId") ? 0 : Convert.ToInt32(dr["iCouponInvoiceId"]));
                    oL.iInvoiceInternalKey = (dr.IsNull("iInvoiceInternalKey") ? 0 : Convert.ToInt32(dr["iInvoiceInternalKey"]));
                    oL.iCouponType = (dr.IsNull("iCouponType") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iCouponType"]));
                    oL.iTblLineId = (dr.IsNull("iTblLineId") ? 0 : Convert.ToInt32(dr["iTblLineId"]));
                    oL.iTblIndex = (dr.IsNull("iTblIndex") ? 0 : Convert.ToInt32(dr["iTblIndex"]));
                    oL.iSubItemId = (dr.IsNull("iSubItemId") ? 0 : Convert.ToInt32(dr["iSubItemId"]));
                    oL.iRoomId = (dr.IsNull("iRoomId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iRoomId"]));
                    oL.iCouponCompanyId = (dr.IsNull("iCouponCompanyId") ? 0 : Convert.ToInt32(dr["iCouponCompanyId"]));
                    oL.sCouponCompanyId = (dr.IsNull("sCouponCompanyId") ? "" : Convert.ToString(dr["sCouponCompanyId"]));
                    oL.sCouponCompany = (dr.IsNull("sCouponCompany") ? "" : Convert.ToString(dr["sCouponCompany"]));
                    oL.iQty = (dr.IsNull("iQty") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iQty"]));
                    oL.iRefType = (dr.IsNull("iRefType") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iRefType"]));
                    oL.iExtraId = (dr.IsNull("iExtraId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iExtraId"]));
                    oL.iPackageId = (dr.IsNull("iPackageId") ? Convert.ToInt16(0) : Convert.ToInt16(dr["iPackageId"]));
                    oL.iReservationLineId = (dr.IsNull("iReservationLineId") ? 0 : Convert.ToInt32(dr["iReservationLineId"]));
                    lst.Add(oL);
                }
            }
            catch (Exception ex)
            {
                bOK = false;
            }
            if (!bOK) return null;

            return lst;
        }
        /// <summary>
        /// Same table as Get reads, but iCouponInvoiceId holds the header's invoice id instead of
        /// the internal key.
        /// </summary>
        public DataSet dsGet(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            _bWith_Decoding_InvoiceId = true;
            return _dsGet(iItemId, dtStart, dtEnd);
        }
        /// <summary>
        /// Resets the cash-register flag so those rows are added once per run. iItemId must be a
        /// key of _Items; with sons only they are read, not the parent's own rooms and add-ons.
        /// </summary>
        public DataSet _dsGet(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            DataSet ds = null;
            _bCashRegistrAdded = false;
            if (_Items[iItemId].Sons != null && _Items[iItemId].Sons.Count > 0)
            {
                foreach (var x in _Items[iItemId].Sons.Values)
                {
                    if (ds == null)
                    {
                        ds = __dsGet(x.iItemId, dtStart, dtEnd);
                    }
                    else
                    {
                        DataSet ds1 = __dsGet(x.iItemId, dtStart, dtEnd);
                        {
                            DataRow dr;
                            // Rows are copied by column position, so each son's table must keep
                            // the first son's column order; a son with more columns throws.
                            for (int ri = 0; ri < ds1.Tables[0].Rows.Count; ri++)
                            {
                                dr = ds.Tables[0].NewRow();
                                ds.Tables[0].Rows.Add(dr);
                                for (int ci = 0; ci < ds1.Tables[0].Columns.Count; ci++)
                                {
                                    dr[ci] = ds1.Tables[0].Rows[ri][ci];
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                ds = __dsGet(iItemId, dtStart, dtEnd);
            }
            return ds;
        }
        /// <summary>
        /// One pass for a single item; each later step reads keys or columns the earlier ones set.
        /// </summary>
        public DataSet __dsGet(short iItemId, DateTime dtStart, DateTime dtEnd)
        {
            DataSet ds = _DBInterface.dsRptCoupons_Rooms(iItemId, _Items[iItemId].iInvoiceItemId, dtStart, dtEnd);
            DataSet dsAdds = _DBInterface.dsRptCoupons_Adds(iItemId, _Items[iItemId].iInvoiceItemId, dtStart, dtEnd);
            // Both calls also widen the key range from the rows' invoice keys before the header
            // cache is loaded.
            UpdsCouponCompanyName(ref ds);
            UpdsCouponCompanyName(ref dsAdds);

            // The parameter is compared with the text of true, "True", so any other spelling
            // leaves package prices as read.
            if (_DBInterface.GetParam(iItemId, "RptCoupons_bValByRes") == Convert.ToString(true))
            {
                Handle_Lina_Packages(ref dsAdds);
            }

            DataRow dr;
            // Add-on rows are appended to the room table by column position, so both queries must
            // return the same column order.
            for (int ri = 0; ri < dsAdds.Tables[0].Rows.Count; ri++)
            {
                dr = ds.Tables[0].NewRow();
                ds.Tables[0].Rows.Add(dr);
                for (int ci = 0; ci < dsAdds.Tables[0].Columns.Count; ci++)
                {
                    dr[ci] = dsAdds.Tables[0].Rows[ri][ci];
                }
            }
            // Runs on room and add-on rows only, before cash-register rows join the table.
            Handle_InvoiceId_for_ChainCoupons(ref ds);

            // Cash-register rows use the report's own item (_iItemId), not the son passed in. With
            // sons, only the first son's pass adds them.
            DataSet dsCR = _DBInterface.dsRptCoupons_CashRegistr(_iItemId, _Items[_iItemId].iInvoiceItemId, dtStart, dtEnd);
            // Runs on every pass, so the key range widens from cash-register rows even on passes
            // that skip them.
            Upd_Coupon_Fields(ref dsCR, dtStart);
            UpdsCouponCompanyName(ref dsCR);
            
            // The flag check stops the copy on every pass after the first in a run.
            for (int ri = 0; ri < dsCR.Tables[0].Rows.Count && !_bCashRegistrAdded; ri++)
            {
                dr = ds.Tables[0].NewRow();
                ds.Tables[0].Rows.Add(dr);
                for (int ci = 0; ci < dsCR.Tables[0].Columns.Count; ci++)
                {
                    dr[ci] = dsCR.Tables[0].Rows[ri][ci];
                }
            }
            _bCashRegistrAdded = true;
            // The header cache is loaded again for this pass's key range, which a later son may
            // have widened.
            __dicIH = null;
            // Must precede Upd_InvoiceId, so a cancelled row already has key 0 and gets no invoice
            // id.
            Handle_InvoiceCancel(ref ds);
            Upd_InvoiceId(ref ds);
            return ds;
        }
        /// <summary>
        /// Active join rows map a base internal key to the keys joined to it; if any joined invoice
        /// is of type Cancelled, the row's key becomes 0. E.g. a row with key 500 and an active
        /// join from 500 to 612, where 612 is Cancelled, ends with key 0.
        /// </summary>
        private void Handle_InvoiceCancel(ref DataSet ds)
        {
            // Joins are read once for the whole current key range of the report item's invoice
            // item.
            DataSet dsIJ = _DBInterface.dsInvoiceJoin(_Items[_iItemId].iInvoiceItemId, _iMinInternalKey, _iMaxInternalKey);
            Dictionary<int, List<int>> dic = new Dictionary<Int32, List<int>>();
            int iB;
            int iI;
            foreach (DataRow dr in dsIJ.Tables[0].Rows)
            {
                if (Convert.ToInt32(dr["iLineStatus"]) == Convert.ToInt32((short)EldeTro.eDbRowStatus_t.Active))
                {
                    iB = Convert.ToInt32(dr["iBaseInvInternalKey"]);
                    iI = Convert.ToInt32(dr["iInvInternalKey"]);
                    if (dic.ContainsKey(iB))
                    {
                        dic[iB].Add(iI);
                    }
                    else
                    {
                        List<int> lst = new List<int>();
                        lst.Add(iI);
                        dic.Add(iB, lst);
                    }
                }
            }
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                iB = Convert.ToInt32(dr["iInvoiceInternalKey"]);
                if (dic.ContainsKey(iB))
                {
                    foreach (int iIV in dic[iB])
                    {
                        // With decoding off the cache is empty, so each joined header is fetched
                        // singly and kept; cancel detection thus works for both entry points.
                        if (!_dicIH.ContainsKey(iIV))
                        {
                            // Rows[0] throws if the header is missing, which ends the report.
                            DataRow dr1 = _DBInterface.dsInvoiceHeader(_Items[_iItemId].iInvoiceItemId, iIV).Tables[0].Rows[0];
                            _dicIH.Add(Convert.ToInt32(dr1["iInvoiceInternalKey"]), new Tuple<short, Int32>(Convert.ToInt16(dr1["iInvoiceType"]), Convert.ToInt32(dr1["iInvoiceId"])));
                        }
                        if (_dicIH.ContainsKey(iIV) && _dicIH[iIV].Item1 == (short)eInvoiceType_t.Cancelled)
                        {
                            dr["iInvoiceInternalKey"] = 0;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Fills coupon fields of cash-register rows from their coupon type and links each row to
        /// its cash-register invoice. Coupon types are fetched once per item and coupon id per
        /// call, null results included.
        /// </summary>
        private void Upd_Coupon_Fields(ref DataSet ds, DateTime dtStart)
        {
            Dictionary<string, bxCouponTypes> dic = new Dictionary<string, bxCouponTypes>();
            Dictionary<Int32, Int32> dicInv = null;
            for (int ri = 0; ri < ds.Tables[0].Rows.Count; ri++)
            {
                DataRow dr = ds.Tables[0].Rows[ri];
                short iItemId;
                eRefType_t eRT = (eRefType_t)Convert.ToInt32(dr["iRefType"]);
                // A Package row whose coupon item is a son (not its own parent) and every Meal row
                // use the report item's parent; other rows use the row's coupon item. For Package
                // rows the coupon item must be in _Items, or the lookup throws out of the report.
                if (eRT == eRefType_t.Package)
                {
                    if (Convert.ToInt16(dr["iCouponItemId"]) != _Items[Convert.ToInt16(dr["iCouponItemId"])].iParentItemId)
                    {
                        iItemId = _Items[_iItemId].iParentItemId;
                    }
                    else
                    {
                        iItemId = Convert.ToInt16(dr["iCouponItemId"]);
                    }
                }
                else if (eRT == eRefType_t.Meal)
                {
                    iItemId = _Items[_iItemId].iParentItemId;
                }
                else
                {
                    iItemId = Convert.ToInt16(dr["iCouponItemId"]);
                }
                int iCouponId = Convert.ToInt32(dr["iCouponId"]);
                bxCouponTypes oC = null;
                string sK = String.Format("{0}~{1}", iItemId, iCouponId);
                if (!dic.ContainsKey(sK))
                {
                    bxCouponTypes oC1 = _DBInterface.CouponType(iItemId, (short)iCouponId);
                    dic.Add(sK, oC1);
                }
                oC = dic[sK];
                if (oC != null)
                {
                    dr["sCouponDesc"] = oC.sDesc;
                    // A coupon value of 0 or less keeps the row's own price.
                    if (oC.cCouponValue > 0)
                    {
                        dr["cPrice"] = oC.cCouponValue;
                    }
                    dr["bMyCoupon"] = oC.bMyCoupon;
                    dr["iCouponCompanyId"] = oC.iCouponCompanyId;
                    // The coupon item id is overwritten with the type's item, which
                    // UpdsCouponCompanyName then uses for the company lookup.
                    dr["iCouponItemId"] = oC.iItemId;
                }
                try
                {
                    // Invoice lines of cash-register documents for dtStart are read once per call,
                    // mapping each line's iRefId to its invoice internal key.
                    if (dicInv == null)
                    {
                        dicInv = new Dictionary<Int32, Int32>();
                        DataSet ds1 = _DBInterface.dsInvoiceLines_By_iBaseDocType_dtCreated(_Items[_iItemId].iInvoiceItemId, (short)EldeTro.eTaxBaseDocType_t.InvoiceCashRegister, dtStart);
                        for (int ri1 = 0; ri1 < ds1.Tables[0].Rows.Count; ri1++)
                        {
                            // dr now points at invoice rows, which is why the code below reaches
                            // the report row through ds.Tables[0].Rows[ri].
                            dr = ds1.Tables[0].Rows[ri1];
                            dicInv.Add(Convert.ToInt32(dr["iRefId"]), Convert.ToInt32(dr["iInvoiceInternalKey"]));
                        }
                    }
                    Int32 iTblLineId = Convert.ToInt32(ds.Tables[0].Rows[ri]["iTblLineId"]);
                    Int32 iInvoiceInternalKey = 0;
                    // A row whose table line id has no invoice keeps its key as read.
                    if (dicInv.ContainsKey(iTblLineId))
                    {
                        iInvoiceInternalKey = dicInv[iTblLineId];
                        ds.Tables[0].Rows[ri]["iInvoiceInternalKey"] = iInvoiceInternalKey;
                        if (iInvoiceInternalKey > 0)
                        {
                            // The first positive key sets both ends; keys 40, 25 and 70 in turn
                            // give min 25 and max 70.
                            if (_iMinInternalKey == 0) _iMinInternalKey = _iMaxInternalKey = iInvoiceInternalKey;
                            if (iInvoiceInternalKey < _iMinInternalKey) _iMinInternalKey = iInvoiceInternalKey;
                            if (_iMaxInternalKey < iInvoiceInternalKey) _iMaxInternalKey = iInvoiceInternalKey;
                        }
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// With decoding on, a positive key found in the header cache sets iCouponInvoiceId to that
        /// header's invoice id; key 0 or a missing header leaves the value as read. With decoding
        /// off, iCouponInvoiceId becomes the internal key, 0 for cancelled rows.
        /// </summary>
        private void Upd_InvoiceId(ref DataSet ds)
        {
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                if (_bWith_Decoding_InvoiceId)
                {
                    Int32 iInvoiceInternalKey = Convert.ToInt32(dr["iInvoiceInternalKey"]); ;
                    if (iInvoiceInternalKey > 0)
                    {
                        if (_dicIH.ContainsKey(iInvoiceInternalKey))
                        {
                            dr["iCouponInvoiceId"] = _dicIH[iInvoiceInternalKey].Item2;
                        }
                    }
                }
                else
                {
                    dr["iCouponInvoiceId"] = dr["iInvoiceInternalKey"];
                }
            }
        }

        /// <summary>
        /// Loaded on first use with the headers (of every reservation item) from min-1 to max+1, and
        /// cleared by each pass of __dsGet once its keys are known. So every key range widening
        /// must happen before the first read of a pass, or headers outside the range are fetched
        /// one at a time later. When decoding is off, it stays empty.
        /// </summary>
        private Dictionary<Int32, Tuple<short, Int32>> _dicIH
        {
            get
            {
                if (__dicIH == null)
                {
                    __dicIH = new Dictionary<Int32, Tuple<short, Int32>>();
                    if (_bWith_Decoding_InvoiceId)
                    {
                        // With keys 25 to 70 this asks for 24 to 71; with no key seen both ends
                        // are 0, so it asks for -1 to 1.
                        DataSet dsIH = _DBInterface.dsInvoiceHeader(_Items[_iItemId].iInvoiceItemId, _iMinInternalKey - 1, _iMaxInternalKey + 1, 0);
                        foreach (DataRow dr in dsIH.Tables[0].Rows)
                        {
                            __dicIH.Add(Convert.ToInt32(dr["iInvoiceInternalKey"]), new Tuple<short, Int32>(Convert.ToInt16(dr["iInvoiceType"]), Convert.ToInt32(dr["iInvoiceId"])));
                        }
                    }
                }
                return __dicIH;
            }
        }

        /// <summary>
        /// For own coupons, takes the key from the first coupon line matching coupon item, coupon
        /// id and trimmed number, overwrites the row's key and widens the range. No line or a key
        /// of 0 leaves the row alone; an error stops the loop silently, leaving later rows
        /// unchanged.
        /// </summary>
        private void Handle_InvoiceId_for_ChainCoupons(ref DataSet ds)
        {
            try
            {
                DataRow dr;
                short iCouponItemId;
                short iCouponId;
                string sCouponNo;
                int iInvoiceInternalKey;
                for (int ri = 0; ri < ds.Tables[0].Rows.Count; ri++)
                {
                    dr = ds.Tables[0].Rows[ri];
                    if (Convert.ToBoolean(dr["bMyCoupon"]) == true)
                    {
                        iCouponItemId = Convert.ToInt16(dr["iCouponItemId"]);
                        iCouponId = Convert.ToInt16(dr["iCouponId"]);
                        sCouponNo = dr["sCouponNo"].ToString().Trim();
                        DataSet ds1 = _DBInterface.dsCouponLines(iCouponItemId, iCouponId, sCouponNo);
                        iInvoiceInternalKey = 0;
                        try
                        {
                            iInvoiceInternalKey = Convert.ToInt32(ds1.Tables[0].Rows[0]["iInvoiceInternalKey"]);
                        }
                        catch { }
                        if (iInvoiceInternalKey > 0)
                        {
                            dr["iInvoiceInternalKey"] = iInvoiceInternalKey;
                            if (iInvoiceInternalKey > 0)
                            {
                                if (_iMinInternalKey == 0) _iMinInternalKey = _iMaxInternalKey = iInvoiceInternalKey;
                                if (iInvoiceInternalKey < _iMinInternalKey) _iMinInternalKey = iInvoiceInternalKey;
                                if (_iMaxInternalKey < iInvoiceInternalKey) _iMaxInternalKey = iInvoiceInternalKey;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// For package add-on rows whose header has bWithLina, adds the reservation line's price,
        /// e.g. 100 plus a line price of 40 gives 140. An error stops the loop silently, leaving
        /// later rows at their read price.
        /// </summary>
        private void Handle_Lina_Packages(ref DataSet dsAdds)
        {
            try
            {
                foreach (DataRow dr in dsAdds.Tables[0].Rows)
                {
                    short iPackageId = Convert.ToInt16(dr["iPackageId"]);
                    if (iPackageId > 0)
                    {
                        short iItemId = Convert.ToInt16(dr["iItemId"]);
                        if (_DBInterface.PackageHeader(iItemId, iPackageId).bWithLina)
                        {
                            Int32 iReservationLineId = Convert.ToInt32(dr["iReservationLineId"]);
                            bxReservations oL = _DBInterface.ResLine(iItemId, iReservationLineId);
                            dr["cPrice"] = Convert.ToDecimal(dr["cPrice"]) + oL.cPrice;
                        }
                    }
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Keyed by each item's own iItemId and built once from the constructor's item id.
        /// </summary>
        private Dictionary<short, bxItemx> _Items
        {
            get
            {
                if (__Items == null)
                {
                    bxItemx obxIt = _DBInterface.Item(_iItemId);
                    __Items = new Dictionary<short, bxItemx>();
                    __Items.Add(obxIt.iItemId, obxIt);
                    if (obxIt.Sons != null && obxIt.Sons.Count > 0)
                    {
                        foreach (bxItemx t in obxIt.Sons.Values)
                        {
                            __Items.Add(t.iItemId, t);
                        }
                    }
                }
                return __Items;
            }
        }

        /// <summary>
        /// Also widens the key range. The item is fetched again only when iItemId differs from the
        /// previous row's, so rows grouped by item need fewer lookups.
        /// </summary>
        private void UpdsCouponCompanyName(ref DataSet ds)
        {
            bxItemx oIt = null;
            short iItemId;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                iItemId = Convert.ToInt16(dr["iItemId"]);
                if (oIt == null || oIt.iItemId != iItemId)
                {
                    oIt = _DBInterface.Item(iItemId);
                }
                short iCouponItemId = Convert.ToInt16(dr["iCouponItemId"]);
                int iCCompanyId = Convert.ToInt32(dr["iCouponCompanyId"]);
                // Names are cached by the row item's parent and company id but fetched with the
                // coupon item id; the first fetch for a key sets the name for every later row with
                // that key.
                string sK = oIt.iParentItemId.ToString() + "~" + iCCompanyId.ToString();
                if (_lstClients.ContainsKey(sK))
                {
                    dr["sCouponCompany"] = _lstClients[sK];
                }
                else
                {
                    bxClientLight cL = _DBInterface.ClientLight(iCouponItemId, iCCompanyId);
                    string sTmp = "";
                    dr["sCouponCompany"] = sTmp = cL.sFullName;
                    _lstClients.Add(sK, sTmp);
                }

                Int32 iInvoiceInternalKey = Convert.ToInt32(dr["iInvoiceInternalKey"]);
                if (iInvoiceInternalKey > 0)
                {
                    if (_iMinInternalKey == 0) _iMinInternalKey = _iMaxInternalKey = iInvoiceInternalKey;
                    if (iInvoiceInternalKey < _iMinInternalKey) _iMinInternalKey = iInvoiceInternalKey;
                    if (_iMaxInternalKey < iInvoiceInternalKey) _iMaxInternalKey = iInvoiceInternalKey;
                }
            }
        }
    }
    public class CRptCoupons_Line
    {
        public Int32 iItemId;
        public String sRefType;
        public Int32 iOrderId;
        public Int32 iClientId;
        public Int16 iAgentId;
        public DateTime dtStart;
        public string sSIName;
        public decimal cPrice;
        public short iCouponItemId;
        public short iCouponId;
        public string sCouponNo;
        public string sCouponDesc;
        public bool bMyCoupon;
        public bool bCouponRecieved;
        /// <summary>
        /// Through Get this holds the invoice internal key, or 0 when there is none or it was
        /// cancelled.
        /// </summary>
        public Int32 iCouponInvoiceId;
        public Int32 iInvoiceInternalKey;

        public short iCouponType;
        public Int32 iTblLineId;
        public Int32 iTblIndex;
        public Int32 iSubItemId;
        public short iRoomId;
        public Int32 iCouponCompanyId;
        public string sCouponCompanyId;
        public string sCouponCompany;
        public short iQty;
        public short iRefType;
        public short iExtraId;
        public short iPackageId;
        public int iReservationLineId;
    }
}
