using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EldeTro;
using EldeTro.Cache;
using Newtonsoft.Json;

namespace GalvaRix.Coupon
{
    /// <summary>
    /// Set Itemid, Data and CouponId before calling Get. IAm looks up Data.WhoAmI(Itemid) on first
    /// use and keeps the result for the life of the object.
    /// </summary>
    public class CouponExtras
    {
        public short Itemid { get; set; }
        public BCDBInterface Data { get; set; }
        public short CouponId { get; set; }

        /// <summary>
        /// Returns null when no active coupon type exists under the item or its parent. Otherwise
        /// it returns one CouponExtra per active join whose right id is the coupon and whose
        /// left-side extra is active in the price list. The list is empty when none qualify.
        /// </summary>
        public List<CouponExtra> Get()
        {
            // When the type is missing or inactive under the current item, the parent's definition
            // is tried. For example, with Itemid 12 and parent 10, coupon CouponId is looked up
            // under item 10 next.
            bxCouponTypes _CouponType = Data.CouponType(Itemid, CouponId);
            if (_CouponType == null || !_CouponType.bActive)
                _CouponType = Data.CouponType(IAm.iParentItemId, CouponId);
            if (_CouponType == null || !_CouponType.bActive)
                return null;
            Int16 _realItem = _CouponType.iItemId;
            // The "to use" join type applies only when this item is a child (parent id differs
            // from own id) and the coupon type came from the parent. For example, with item 12,
            // parent 10 and the type found under 10, et_27 is used. Any other combination uses
            // et_26.
            eJoinType_t eJoinJType = (IAm.iParentItemId != IAm.iItemId) && (_realItem == IAm.iParentItemId) ? eJoinType_t.et_27_Coupon_Extras_ToUse : eJoinType_t.et_26_Coupon_Extras;
            var _joins = Data.TblJoins_ByRightId(_realItem, eJoinJType, CouponId);

            var _extras = new List<CouponExtra>();
            foreach (var join in _joins)
            {
                if (!join.bActive)
                    continue;
                // The right side of a join holds the coupon id and the left side the extra id.
                // Joins whose right id differs are skipped.
                if (join.iRightId == CouponId)
                {
                    // Price-list extras are looked up under the item that owns the coupon type,
                    // not under Itemid.
                    var oPriceListExtra = Data.ItemExtrasPriceList(_realItem, join.iLeftId);
                    if (!oPriceListExtra.bActive)
                        continue;
                    // ItemId comes from the join row, so callers use it as the item the extra
                    // belongs to.
                    _extras.Add(new CouponExtra { Desc = oPriceListExtra.sDesc, ExtraId = join.iLeftId, ItemId = join.iItemId, JoinType = join.iJoinType });
                }
            }
            return _extras;
        }

        private CWhoAmI _IAm;
        /// <summary>
        /// Created lazily, so Data and Itemid must be set before the first call that reads IAm.
        /// </summary>
        private CWhoAmI IAm { get { if (_IAm == null) _IAm = Data.WhoAmI(Itemid); return _IAm; } }
    }

    /// <summary>
    /// One extra granted by a coupon: its description, extra id, the item id of its join row and
    /// the join type.
    /// </summary>
    public class CouponExtra
    {
        public string Desc { get; set; }
        public int ExtraId { get; set; }
        public short ItemId { get; set; }
        public short JoinType { get; set; }
    }

    /// <summary>
    /// One issued coupon. Set iCouponItemId and iCouponInternalKey, then call LoadFromDB to fill
    /// the header fields and lstCouponExtras. DisplayInfo reuses the BCDBInterface kept by that
    /// call.
    /// </summary>
    public class BCDynamicCoupon
    {
        BCDBInterface _DBInterface;

        /// <summary>
        /// Starts true and is replaced by the stored iStatus when a header row is found.
        /// </summary>
        public bool bStatus = true;


        public short iItemId;

        public short iCouponItemId;
        public Int32 iCouponInternalKey;

        public Int32 iSeriesId;
        public short iCouponId;
        public Int32 iClientId;//iClientLight_Id
        public string sCouponNo;
        public Int32 iGuestClientId;//iClientLight_Id

        public decimal cValue;
        public DateTime dtValidEnd;
        public DateTime dtCreated;
        public Int32 iCreatedBy;
        public bool bUsed;


        public List<CDynamicCouponExtra> lstCouponExtras = new List<CDynamicCouponExtra>();

        /// <summary>
        /// Returns false if any step throws. Fields assigned before the failure keep their new
        /// values, and _DBInterface stays set even then.
        /// </summary>
        public bool LoadFromDB(BCDBInterface DBInterface)
        {
            _DBInterface = DBInterface;
            bool bRet = true;

            try
            {
                //1) Coupon Header.
                DataSet _ds = _DBInterface.dsCouponLines(iCouponItemId, iCouponInternalKey);
                // When no header row exists, the header fields keep their current values, but the
                // extra lines are still loaded.
                if (_ds.Tables.Count > 0 && _ds.Tables[0].Rows.Count > 0)
                {
                    DataRow _dr = _ds.Tables[0].Rows[0];
                    //since it's a dynamic coupon there's no need for "clone" functionality, iClientId and iGuestClientId should hold always the real client ids.
                    //can't use it to decide if dynamic - cause live coupons will be that series
                    iSeriesId = Convert.ToInt16(_dr["iSeriesId"]);

                    iCouponId = Convert.ToInt16(_dr["iCouponId"]);
                    sCouponNo = _dr["sCouponNo"].ToString();
                    // Each client id is read in its own try block. A DBNull or an unconvertible
                    // value keeps the previous value (0 on a new object) instead of failing the
                    // whole load.
                    try
                    {
                        iClientId = Convert.ToInt32(_dr["iClientId"]);

                    }
                    catch
                    {

                    }
                    try
                    {
                        iGuestClientId = Convert.ToInt32(_dr["iGuestClientId"]);

                    }
                    catch
                    {

                    }
                    cValue = Convert.ToDecimal(_dr["cValue"]);
                    dtValidEnd = Convert.ToDateTime(_dr["dtValidEnd"]);
                    dtCreated = Convert.ToDateTime(_dr["dtCreated"]);
                    iCreatedBy = Convert.ToInt32(_dr["iCreatedBy"]);
                    bUsed = _dr.IsNull("bUsed") ? false : Convert.ToBoolean(_dr["bUsed"]);
                    // A numeric iStatus converts to true for any nonzero value.
                    bStatus = Convert.ToBoolean(_dr["iStatus"]);

                }
                //2) Coupon Lines.
                _ds = _DBInterface.dsCouponLinesLines(iCouponItemId, iCouponInternalKey);
                // The list is cleared first, so calling LoadFromDB again replaces the lines
                // instead of appending to them.
                lstCouponExtras.Clear();
                // The Tables.Count test in the loop condition means an empty DataSet gives no
                // lines and no exception.
                for (int x = 0; _ds.Tables.Count > 0 && x < _ds.Tables[0].Rows.Count; x++)
                {
                    DataRow _dr = _ds.Tables[0].Rows[x];
                    CDynamicCouponExtra _CouponExtra = new CDynamicCouponExtra();
                    _CouponExtra.iExtraItemId = Convert.ToInt16(_dr["iExtraItemId"]);
                    _CouponExtra.iExtraId = Convert.ToInt16(_dr["iExtraId"]);
                    _CouponExtra.iIndex = Convert.ToInt16(_dr["iIndex"]);
                    _CouponExtra.iQty = Convert.ToInt16(_dr["iQty"]);
                    // Each package flag stays false when its column is DBNull.
                    if (!_dr.IsNull("bIsPackageHeader"))
                        _CouponExtra.bIsPackageHeader = Convert.ToBoolean(_dr["bIsPackageHeader"]);
                    if (!_dr.IsNull("bPackageWithLina"))
                        _CouponExtra.bPackageWithLina = Convert.ToBoolean(_dr["bPackageWithLina"]);
                    if (!_dr.IsNull("bIsPackageLine"))
                        _CouponExtra.bIsPackageLine = Convert.ToBoolean(_dr["bIsPackageLine"]);
                    lstCouponExtras.Add(_CouponExtra);
                }
                // Only a coupon with series id 0 and no stored lines gets default extras, taken
                // from the coupon-extras joins of its own item.
                if (iSeriesId == 0 && lstCouponExtras.Count == 0)
                {
                    var _joins = _DBInterface.TblJoins_ByRightId(iCouponItemId, eJoinType_t.et_26_Coupon_Extras, iCouponId);
                    // The Count == 0 test ends the loop once one active join has been added, so at
                    // most one default extra is created. For example, joins [inactive, A, B] yield
                    // only A.
                    for (int i = 0; lstCouponExtras.Count == 0 && i < _joins.Count; i++)
                    {
                        var _join = _joins[i];
                        if (!_join.bActive)
                            continue;

                        CDynamicCouponExtra _CouponExtra = new CDynamicCouponExtra();
                        _CouponExtra.iExtraItemId = iCouponItemId;
                        _CouponExtra.iExtraId = Convert.ToInt16(_join.iLeftId);
                        _CouponExtra.iIndex = Convert.ToInt16(0);

                        var _extra = _DBInterface.ItemExtrasPriceList(_CouponExtra.iExtraItemId, _CouponExtra.iExtraId);
                        // The default quantity comes from the extra's price-list entry.
                        _CouponExtra.iQty = _extra.iDefaultQty;

                        lstCouponExtras.Add(_CouponExtra);

                    }
                }
            }
            catch
            {
                bRet = false;
            }

            return bRet;


        }

        /// <summary>
        /// Loads from the database only while _DBInterface is unset. After any earlier LoadFromDB
        /// call, even a failed one, the DBInterface argument is ignored and no reload happens.
        /// </summary>
        public CDynamicCoupon_DisplayInfo DisplayInfo(BCDBInterface DBInterface)
        {
            if (_DBInterface == null)
                LoadFromDB(DBInterface);
            CDynamicCoupon_DisplayInfo Ret = new CDynamicCoupon_DisplayInfo();
            bxItemx _CppItem = _DBInterface.Item(iCouponItemId);
            // Each lookup falls back to the other client id when its own is 0. For example,
            // iClientId 0 and iGuestClientId 44 set both Client and GuestClient to client 44.
            Ret.GuestClient = _DBInterface.ClientLight(_CppItem.iParentItemId, iGuestClientId > 0 ? iGuestClientId : iClientId); //search within parent item id due to users issue
            Ret.Client = _DBInterface.ClientLight(_CppItem.iParentItemId, iClientId > 0 ? iClientId : iGuestClientId);

            // The language comes from the guest client when a guest id is set, otherwise from the
            // client. It then selects the header, parameter texts, term lines and extra names.
            Int16 iLang = iGuestClientId > 0 ? (Int16)Ret.GuestClient.eLang : (Int16)Ret.Client.eLang;
            Int16 iSubLang = 0;
            Ret.ItemResFormHeader = new CItemResFormHeader(_DBInterface);
            Ret.ItemResFormHeader.LoadFromDB(iCouponItemId, iLang, iSubLang);

            // Each text is split at newlines by first turning them into '~', so a '~' already in
            // the text also splits it. For example, "A\nB~C" gives A, B and C. Empty pieces from
            // doubled separators are dropped, and a missing parameter gives no lines.
            string s = _DBInterface.GetParamLong(iCouponItemId, iLang, "DynamicCoupons_OpeningLine");
            if (s == null)
                s = "";
            s = s.Replace("\n", "~");
            string[] ArrRemarks = s.Split((Convert.ToChar("~")));
            for (int iSplit = 0; iSplit < ArrRemarks.Length; iSplit++)
            {
                if (!string.IsNullOrEmpty(ArrRemarks[iSplit]))
                    Ret.OpeningLine.Add(ArrRemarks[iSplit]);
            }
            s = _DBInterface.GetParamLong(iCouponItemId, iLang, "DynamicCoupons_BottomLine");
            if (s == null)
                s = "";
            s = s.Replace("\n", "~");
            ArrRemarks = s.Split((Convert.ToChar("~")));
            for (int iSplit = 0; iSplit < ArrRemarks.Length; iSplit++)
            {
                if (!string.IsNullOrEmpty(ArrRemarks[iSplit]))
                    Ret.BottomLine.Add(ArrRemarks[iSplit]);
            }

            s = _DBInterface.GetParamLong(iCouponItemId, iLang, "DynamicCoupons_BottomLine2");
            if (s == null)
                s = "";
            s = s.Replace("\n", "~");
            ArrRemarks = s.Split((Convert.ToChar("~")));
            for (int iSplit = 0; iSplit < ArrRemarks.Length; iSplit++)
            {
                if (!string.IsNullOrEmpty(ArrRemarks[iSplit]))
                    Ret.BottomLine_2.Add(ArrRemarks[iSplit]);
            }

            //term lines
            if (iLang == 0)
            {
                // Language 0 reads term-line parameters 0 to 9, language 1 reads 10 to 14, and any
                // other language gets no term lines. Empty or missing parameters are skipped.
                for (int x = 0; x < 10; x++)
                {
                    s = _DBInterface.GetParamLong(iCouponItemId, iLang, "DynamicCoupons_sTermLines_" + x.ToString());
                    if (s != null && s.Length > 0)
                    {
                        // HTML breaks become newlines, then one pass collapses doubled newlines.
                        // Replace does not rescan its own output, so "\n\n\n" becomes "\n\n".
                        s = s.Replace("<br/>", "\n");
                        s = s.Replace("<br />", "\n");
                        s = s.Replace("\n\n", "\n");

                        Ret.TermLines.Add(s);
                    }
                }
            }
            else if (iLang == 1)
            {
                for (int x = 10; x < 15; x++)
                {
                    s = _DBInterface.GetParamLong(iCouponItemId, iLang, "DynamicCoupons_sTermLines_" + x.ToString());
                    if (s != null && s.Length > 0)
                    {
                        s = s.Replace("<br/>", "\n");
                        s = s.Replace("<br />", "\n");
                        s = s.Replace("\n\n", "\n");

                        Ret.TermLines.Add(s);
                    }
                }
            }

            Ret.Params = new ResConfirmationParams();
            // Confirmation parameters are filled with sub-language 0 for the coupon's item.
            Ret.Params.Fill(_DBInterface, _CppItem.iItemId, iSubLang);

            if (!string.IsNullOrEmpty(Ret.Params.sLogoPath))
            {
                // The logo width is set only when a logo path exists. It stays 100 when the
                // iLogoWidth parameter is blank, fails to convert or is 0. For example, "0" and
                // "abc" give 100, while "180" gives 180.
                int iLogoWid = 100;
                string s1 = _DBInterface.GetParam(_CppItem.iItemId, "iLogoWidth");
                try
                {
                    if (!string.IsNullOrEmpty(s1))
                        iLogoWid = Convert.ToInt32(_DBInterface.GetParam(_CppItem.iItemId, "iLogoWidth"));
                }
                catch
                { }
                if (iLogoWid == 0)
                    iLogoWid = 100;

                Ret.iLogoWidth = iLogoWid;
            }

            bxCouponTypes _coupontype = _DBInterface.CouponType(iCouponItemId, iCouponId);
            Ret.sCoupnDesc = _coupontype.sDesc;

            // The coupon remark is the text stored for this item under the CouponRemark type with
            // the coupon id as reference. It is split into lines the same way as the parameter
            // texts.
            CtblRemarkLine _CtblRemarkLine = new CtblRemarkLine(_DBInterface);
            _CtblRemarkLine.iItemId = iCouponItemId;
            _CtblRemarkLine.etblTextRefType = etblTextRefType_t.CouponRemark;
            _CtblRemarkLine.iRefId = iCouponId;
            _CtblRemarkLine.LoadFromDB();
            if (!string.IsNullOrEmpty(_CtblRemarkLine.sRemark))
            {
                s = _CtblRemarkLine.sRemark;
                if (s == null)
                    s = "";
                s = s.Replace("\n", "~");
                ArrRemarks = s.Split((Convert.ToChar("~")));
                for (int iSplit = 0; iSplit < ArrRemarks.Length; iSplit++)

                {
                    if (!string.IsNullOrEmpty(ArrRemarks[iSplit]))
                        Ret.CouponRemark.Add(ArrRemarks[iSplit]);
                }
            }

            //get sales rep name
            if (iCreatedBy > 0)
            {
                var _user = _DBInterface.Users(_CppItem.iRealParentItemId, iCreatedBy);
                Ret.sClerkName = _user.sFullName;
            }



            // Extras is null on a new display info, so the list is created here, and the block
            // below runs every time.
            if (Ret.Extras == null)
                Ret.Extras = new List<CDynamicCouponExtra_Plus>();
            {
                foreach (var _ext in lstCouponExtras)
                {
                    CDynamicCouponExtra_Plus _ExtPlus = new CDynamicCouponExtra_Plus(_ext);
                    var _Xtra = _DBInterface.ItemExtrasPriceList(_ext.iExtraItemId, _ext.iExtraId);
                    // Language 0 uses sDesc, and any other language uses sDesc_1 with a fallback
                    // to sDesc. When the name is still empty, the extra is shown as "unknown" with
                    // quantity 0.
                    _ExtPlus.sExtraName = iLang == 0 ? _Xtra.sDesc : _Xtra.sDesc_1;
                    // The picture address combines the extra's item id with its picture file name.
                    _ExtPlus.sPic = string.Format("https://secure.example/Images/{0}/{1}", _Xtra.iItemId, _Xtra.sPic);
                    if (iLang > 0 && string.IsNullOrEmpty(_ExtPlus.sExtraName))
                        _ExtPlus.sExtraName = _Xtra.sDesc;
                    if (string.IsNullOrEmpty(_ExtPlus.sExtraName))
                    {
                        _ExtPlus.sExtraName = "unknown";
                        _ExtPlus.iQty = 0;
                        
                    }

                    Ret.Extras.Add(_ExtPlus);
                }
            }



            return Ret;
        }


    }

    /// <summary>
    /// One extra line of a dynamic coupon, either read from the coupon's stored lines or built from
    /// a default join.
    /// </summary>
    public class CDynamicCouponExtra
    {

        public short iExtraItemId;
        public int iIndex;
        public short iExtraId;
        public int iQty;

        public bool bIsPackageHeader;
        public bool bIsPackageLine;
        public bool bPackageWithLina;
    }

    public class CDynamicCouponExtra_Plus : CDynamicCouponExtra
    {
        public string sExtraName;
        public string sPic;

        public CDynamicCouponExtra_Plus()
        {
            //default
        }
        /// <summary>
        /// Copies all seven base fields. sExtraName and sPic stay null until DisplayInfo fills
        /// them.
        /// </summary>
        public CDynamicCouponExtra_Plus(CDynamicCouponExtra ToCopy)
        {
            bIsPackageHeader = ToCopy.bIsPackageHeader;
            bIsPackageLine = ToCopy.bIsPackageLine;
            bPackageWithLina = ToCopy.bPackageWithLina;
            iExtraId = ToCopy.iExtraId;
            iExtraItemId = ToCopy.iExtraItemId;
            iIndex = ToCopy.iIndex;
            iQty = ToCopy.iQty;

        }
    }


    /// <summary>
    /// Everything DisplayInfo gathers to show one dynamic coupon. The string lists start empty and
    /// get one entry per non-empty line.
    /// </summary>
    public class CDynamicCoupon_DisplayInfo
    {
        public bxClientLight GuestClient;
        public bxClientLight Client;

        public CItemResFormHeader ItemResFormHeader;
        public ResConfirmationParams Params;

        public List<string> OpeningLine = new List<string>();
        public List<string> BottomLine = new List<string>();
        public List<string> BottomLine_2 = new List<string>();
        public List<string> TermLines = new List<string>();

        public string sCoupnDesc;

        public string sClerkName;
        public List<string> CouponRemark = new List<string>();

        /// <summary>
        /// Stays 100 unless a logo path exists and a nonzero width parameter converts.
        /// </summary>
        public Int32 iLogoWidth = 100;

        public List<CDynamicCouponExtra_Plus> Extras;
    }

    /// <summary>
    /// Set Balance, Company, Data, ItemId, Lang and Search before calling Convert. Msg is
    /// overwritten by each failed item, so after Convert it holds only the latest message.
    /// </summary>
    public class ExternalCoupons
    {
        public TorteLin.External.Services.Dts.DtsGetBalanceResult Balance { get; set; }
        public byte Company { get; set; }
        public BCDBInterface Data { get; set; }
        public short ItemId { get; set; }
        public List<CouponExrtra> Coupons { get; set; }
        public string Msg { get; set; }
        public short Lang { get; set; }
        public string Search { get; set; }

        /// <summary>
        /// Replaces Coupons with one entry per selected balance item that resolves to a coupon type
        /// and extra. Unselected items are skipped. Company picks how each item is matched and how
        /// quantity and value are derived.
        /// </summary>
        public void Convert()
        {
            Coupons = new List<CouponExrtra>();
            for (int index = 0; index < Balance.Items.Count; index++)
            {
                TorteLin.External.Services.Dts.Item balanceItem = Balance.Items[index];
                if (balanceItem.Selected)
                {
                    // Company is a byte, and each case label is the enum value cast to int.
                    switch (Company)
                    {
                        case (int)EldeTro.eExternalCouponCompanies.DTS:
                            // The first case matches on the full barcode. Among the candidates, it
                            // takes the first whose coupon-company client has an sID equal to the
                            // item's organization id.
                            var list = TryFindCoupon(balanceItem.FullBarCode);
                            // With no candidate coupon types, Msg gets message 2015 formatted with
                            // the barcode. With candidates but no organization match, it gets
                            // message 2020 formatted with the organization id.
                            if (list.Count > 0)
                            {
                                bxCouponTypes ct = null;
                                foreach (var candiate in list)
                                {
                                    if (Data.ClientLight(ItemId, candiate.iCouponCompanyId).sID == balanceItem.OrganizationId)
                                    {
                                        ct = candiate;
                                        break;
                                    }
                                }

                                if (ct != null)
                                {
                                    var extras = new CouponExtras { CouponId = (short)ct.iCouponId, Data = Data, Itemid = ItemId };
                                    var get = extras.Get();
                                    // Only the first extra returned for the coupon type is used.
                                    if (get.Count > 0)
                                    {
                                        // Builds a balance result holding this one item plus the
                                        // customer and confirmation number. It is serialized into
                                        // UseBarcode, so the use record carries that single-item
                                        // result.
                                        var balance = new TorteLin.External.Services.Dts.DtsGetBalanceResult
                                        {
                                            Customer = new TorteLin.External.Services.Dts.Customer
                                            {
                                                FirstName = Balance.Customer.FirstName,
                                                LastName = Balance.Customer.LastName,
                                                MemberId = Balance.Customer.MemberId,
                                                OrganizationId = Balance.Customer.OrganizationId,
                                                OrganizationName = Balance.Customer.OrganizationName
                                            },
                                            Items = new List<TorteLin.External.Services.Dts.Item>
                                            {
                                                new TorteLin.External.Services.Dts.Item
                                                {
                                                    BenefitId = balanceItem.BenefitId,
                                                    BusinessName = balanceItem.BusinessName,
                                                    Expiry = balanceItem.Expiry,
                                                    FullBarCode = balanceItem.FullBarCode,
                                                    MemberId = balanceItem.MemberId,
                                                    Name = balanceItem.Name,
                                                    OrganizationId = balanceItem.OrganizationId,
                                                    PosBarcode = balanceItem.PosBarcode,
                                                    Quantity = balanceItem.Quantity,
                                                    RealizationsHistoryItems = balanceItem.RealizationsHistoryItems
                                                }
                                            },
                                            DtsConfirmationNumber = Balance.DtsConfirmationNumber
                                        };
                                        var s = new EldeTro.EzSerializer<TorteLin.External.Services.Dts.DtsGetBalanceResult>().Serialize(balance);
                                        Coupons.Add(new CouponExrtra
                                        {
                                            ExtraId = (short)get[0].ExtraId,
                                            Qty = System.Convert.ToInt16(balanceItem.Quantity),
                                            CouponId = (short)ct.iCouponId,
                                            CouponItemId = get[0].ItemId,
                                            Value = ct.cCouponValue,
                                            Use = new CouponUse
                                            {
                                                FullBarcode = balanceItem.FullBarCode,
                                                Search = Search,
                                                UseBarcode = s
                                            }
                                        });
                                    }
                                }
                                else
                                    Msg = string.Format(Data.Msg(2020, Lang), balanceItem.OrganizationId);
                            }
                            else
                                Msg = string.Format(Data.Msg(2015, Lang), balanceItem.FullBarCode);
                            break;
                        case (int)EldeTro.eExternalCouponCompanies.Leumi:
                            // The second case matches on the benefit id and takes the first
                            // candidate without an organization check. When no type or no extra is
                            // found, the item is skipped without setting Msg.
                            var findcoupons = TryFindCoupon(balanceItem.BenefitId);
                            if (findcoupons.Count > 0)
                            {
                                var couponId = findcoupons[0].iCouponId;
                                var extras = new CouponExtras { CouponId = (short)couponId, Data = Data, Itemid = ItemId };
                                var get = extras.Get();
                                if (get.Count > 0)
                                    Coupons.Add(new CouponExrtra
                                    {
                                        ExtraId = (short)get[0].ExtraId,
                                        Qty = System.Convert.ToInt16(balanceItem.Quantity),
                                        CouponId = (short)couponId,
                                        CouponItemId = get[0].ItemId,
                                        Value = findcoupons[0].cCouponValue,
                                        Use = new CouponUse
                                        {
                                            FullBarcode = balanceItem.FullBarCode,
                                            Search = Search
                                        }
                                    });
                            }
                            break;
                        case (int)EldeTro.eExternalCouponCompanies.Visa:
                            // The third case scales by the extra's default quantity, treating 0 as
                            // 1. For example, Quantity "2", default 3 and coupon value 90 give Qty
                            // 6 and Value 30. A missing coupon type sets Msg to 2015 and a coupon
                            // type without extras sets it to 2023.
                            var findcoupons2 = TryFindCoupon(balanceItem.BenefitId);
                            if (findcoupons2.Count > 0)
                            {
                                var couponId = findcoupons2[0].iCouponId;
                                var extras = new CouponExtras { CouponId = (short)couponId, Data = Data, Itemid = ItemId };
                                var get = extras.Get();
                                if (get.Count > 0)
                                {
                                    var info = Data.ItemExtrasPriceList(get[0].ItemId, get[0].ExtraId);
                                    Coupons.Add(new CouponExrtra
                                    {
                                        ExtraId = (short)get[0].ExtraId,
                                        Qty = (short)(Int16.Parse(balanceItem.Quantity) * (info.iDefaultQty == 0 ? 1 : info.iDefaultQty)),
                                        CouponId = (short)findcoupons2[0].iCouponId,
                                        CouponItemId = findcoupons2[0].iItemId,
                                        Value = findcoupons2[0].cCouponValue / (info.iDefaultQty == 0 ? 1 : info.iDefaultQty),
                                        Use = new CouponUse
                                        {
                                            FullBarcode = Balance.DtsConfirmationNumber,
                                            Quantity = balanceItem.Quantity,
                                            UseBarcode = balanceItem.FullBarCode,
                                            Search = Search
                                        }
                                    });
                                }
                                else
                                    Msg = string.Format(Data.Msg(2023, Lang), findcoupons2[0].sDesc);
                            }
                            else
                                Msg = string.Format(Data.Msg(2015, Lang), balanceItem.BenefitId);
                            break;
                        // Any other company carries the coupon data in the balance item fields:
                        // BenefitId is the extra id, Name the coupon id, BusinessName the coupon
                        // item id, OrganizationId the value and MemberId the use barcode. Parse
                        // throws FormatException on non-numeric text.
                        default:
                            Coupons.Add(new CouponExrtra
                            {
                                ExtraId = Int16.Parse(balanceItem.BenefitId),
                                Qty = Int16.Parse(balanceItem.Quantity),
                                CouponId = Int16.Parse(balanceItem.Name),
                                CouponItemId = Int16.Parse(balanceItem.BusinessName),
                                Value = Decimal.Parse(balanceItem.OrganizationId),
                                Use = new CouponUse
                                {
                                    FullBarcode = balanceItem.FullBarCode,
                                    Quantity = balanceItem.Quantity,
                                    UseBarcode = balanceItem.MemberId
                                }
                            });
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the active coupon types whose sBenefitId equals Search. When there are none, it
        /// walks the active variant joins and returns the active coupon types whose id equals the
        /// left id of the first join that matches any. The variant step compares only against join
        /// left ids. Returns an empty list when nothing matches.
        /// </summary>
        private List<bxCouponTypes> TryFindCoupon(string Search)
        {
            List<bxCouponTypes> list = Data.CouponTypes(ItemId);
            list = list.Where(CT => CT.sBenefitId == Search && CT.bActive).ToList();
            if (list.Count > 0)
                return list;

            foreach (var CouponVariant in Data.TblJoins(ItemId, eJoinType_t.et_42_LinaCoupon_Variant).Where(C => C.bActive).ToList())
            {
                // The item's coupon types are fetched again for each join, and the filter checks
                // only activity and the join's left id.
                list = Data.CouponTypes(ItemId);
                list = list.Where(CT => CT.bActive && CT.iCouponId == CouponVariant.iLeftId).ToList();
                if (list.Count > 0)
                    return list;
            }

            return new List<bxCouponTypes>();
        }
    }

    /// <summary>
    /// One coupon resolved from an external balance item: the extra it grants, its quantity, the
    /// coupon type and item, the value per unit, and how it was used.
    /// </summary>
    public class CouponExrtra
    {
        public short ExtraId { get; set; }
        public short Qty { get; set; }
        public short CouponId { get; set; }
        public short CouponItemId { get; set; }
        public decimal Value { get; set; }
        public CouponUse Use { get; set; }
    }

    /// <summary>
    /// Text fields recording a redemption. Which barcode or confirmation number goes into
    /// FullBarcode and UseBarcode depends on the company case in Convert.
    /// </summary>
    public class CouponUse
    {
        public String FullBarcode { get; set; }
        public String Quantity { get; set; }
        public String Price { get; set; }
        public String UseBarcode { get; set; }
        public String Search { get; set; }
    }
}
