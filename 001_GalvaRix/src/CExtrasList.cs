/*
 * Keeps an in-memory set of extras for one item, indexed by extra id and by barcode, and fills it
 * either from database result sets or from a cache of typed rows. The lookups and the max-id
 * property first run a full load when the id map is empty and a positive item id was given at
 * construction; otherwise they read the maps as they are. Both loaders create or update CExtra
 * objects from rows and keep only those that pass type and active filters. They then walk join
 * lists to attach coupon-only flags, profit centers, price categories and treatments, but only to
 * extras already in the map. The database loader can run an incremental quick load based on the
 * time of the last successful load, and Clear resets that time so the next load is full.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalteRia.Data.Types;
using EldeTro;
using EldeTro.Cache;

namespace GalvaRix
{
    /// <summary>
    /// Instances keep state between calls: the two maps, the last-load time and the department tree
    /// persist, so what a load produces depends on earlier loads on the same object.
    /// </summary>
    public class CExtrasList
    {
        /// <summary>
        /// Keyed by iExtraId. The lazy-load checks treat an empty map as "not loaded yet", so a
        /// successful load that returns no rows is repeated on the next lookup.
        /// </summary>
        public Dictionary<int, CExtra> dicExtras;
        /// <summary>
        /// Loads on demand with both profit centers and price categories requested and the
        /// MenuItems filter, the same arguments Refresh and the other lookups use.
        /// </summary>
        public List<CExtra> lstExtras
        {
            get
            {
                // _iItemId is set only by the second constructor. With the first one it stays 0,
                // so nothing is ever loaded lazily and callers must call a LoadFromDB overload
                // themselves.
                if ((dicExtras.Count == 0) && (_iItemId > 0))
                {
                    LoadFromDB(_iItemId, 0,_iParentItemId,eItemsType_t.MenuItems,true, true, _eLang);
                }
                // Each read builds a new list from the map's values. Adding to or removing from
                // that list does not change dicExtras, but the CExtra objects in it are the same
                // instances the map holds.
                return dicExtras.Values.ToList<CExtra>();
            }
        }
        /// <summary>
        /// First barcode wins: a later extra with the same barcode is not added and does not
        /// replace the earlier one. Entries are removed only by Clear or a full load, so a barcode
        /// can still point to an extra that is no longer in dicExtras.
        /// </summary>
        Dictionary<string, CExtra> dictBarCode = new Dictionary<string, CExtra>();
        /// <summary>
        /// Used only by the lazy loads and Refresh; the public loaders take their own language
        /// argument.
        /// </summary>
        private eLang_t _eLang = eLang_t.Heb;
        private string _sSQL_Select;
        /// <summary>
        /// This is a fixed early date, far older than the ten-day window the database loader
        /// checks, so the first load after construction or Clear is always a full one.
        /// </summary>
        private DateTime _dtLastLoad = Convert.ToDateTime("2001-01-01");
        private string sSQL;
        /// <summary>
        /// The database loader keeps its result set and current row in these fields rather than in
        /// locals, so they still hold the last query's data after a load returns.
        /// </summary>
        private DataSet ds;
        private DataRow dr;
        /// <summary>
        /// Created on the first SpaItems load, with that call's parent item id and language. Later
        /// loads reuse it even if they pass a different parent item id.
        /// </summary>
        private CDeptsRelations _DeptsTree;
        private short _iItemId;
        private short _iParentItemId;

        /// <summary>
        /// Every database query goes through this interface, and every CExtra this class creates
        /// receives it.
        /// </summary>
        BCDBInterface _DBInterface;

        /// <summary>
        /// With no item id, the lazy loading in the lookups never fires, and GetExtraBy_iExtraId
        /// can only return placeholders.
        /// </summary>
        public CExtrasList(BCDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
            dicExtras = new Dictionary<int, CExtra>();
        }
        /// <summary>
        /// The item id, parent item id and language stored here are the arguments every lazy load
        /// and Refresh pass to the full LoadFromDB overload.
        /// </summary>
        public CExtrasList(BCDBInterface a_DBInterface, short iItemId, short iParentItemId, eLang_t eLang)
        {
            _iItemId = iItemId;
            _iParentItemId = iParentItemId;
            _eLang = eLang;
            _DBInterface = a_DBInterface;
            dicExtras = new Dictionary<int, CExtra>();
        }
       
        /// <summary>
        /// Resetting _dtLastLoad to the early date makes the next database load a full one: the
        /// maps are cleared and rows are requested from the fixed early date rather than since the
        /// last load.
        /// </summary>
        public void Clear()
        {
            dicExtras.Clear();
            dictBarCode.Clear();
            _dtLastLoad = Convert.ToDateTime("2001-01-01");
        }
        /// <summary>
        /// _dtLastLoad is not reset here. If the last successful load was within ten days this is a
        /// quick load, which updates or adds changed rows without clearing the maps; otherwise it
        /// is a full reload. The boolean result is discarded.
        /// </summary>
        public void Refresh()
        {
            DateTime NowDate = dt.Now();
            LoadFromDB(_iItemId, 0, _iParentItemId, eItemsType_t.MenuItems, true, true, _eLang);
        }
        /// <summary>
        /// Returns the first extra, in map enumeration order, whose sDesc equals the argument
        /// either as given or with doubled single quotes collapsed. For example, "Joe''s" also
        /// matches a stored "Joe's". Returns null when nothing matches, and a null sDesc argument
        /// throws on Replace.
        /// </summary>
        public CExtra GetExtraBy_sDesc(string sDesc)
        {
            if ((dicExtras.Count == 0) && (_iItemId > 0))
            {
                LoadFromDB(_iItemId, 0,_iParentItemId, eItemsType_t.MenuItems, true, true, _eLang);
            }
            CExtra LastExtra = null;
            CExtra MyExtra = null;
            // The loop stops at the first match. Each read of lstExtras builds a fresh list, so
            // the loop reads it twice per step.
            for (int i = 0; ((MyExtra == null) && (i < lstExtras.Count)); i++)
            {
                LastExtra = lstExtras[i];
                if ((LastExtra.sDesc == sDesc) || (LastExtra.sDesc == sDesc.Replace("''", "'") ))
                {
                    MyExtra = LastExtra;
                }
            }
            return MyExtra;
        }
        /// <summary>
        /// Always tries to return a non-null extra for a positive id. If the id is not in the map
        /// it reloads, and if the id is still missing it inserts a placeholder with an empty
        /// description, so later calls find that placeholder without touching the database again.
        /// </summary>
        public CExtra GetExtraBy_iExtraId(int iExtraId)
        {
            bool loaded = false;
            if ((dicExtras.Count == 0) && (_iItemId > 0))
            {
                LoadFromDB(_iItemId, 0, _iParentItemId, eItemsType_t.MenuItems, true, true, _eLang);
                loaded = true;
            }
            
            CExtra MyExtra = null;
            // Convert.ToInt16 in every placeholder branch throws OverflowException for ids above
            // 32767. Because the method has no catch, that exception reaches the caller.
            if (!dicExtras.ContainsKey(iExtraId))
            {
                // The map already held entries before this call, so Clear plus a full reload is
                // used to pick up an extra that may have been added since. This branch adds a
                // placeholder even for a zero or negative id.
                if ((_iItemId > 0) && (!loaded))
                {
                    Clear();
                    LoadFromDB(_iItemId, 0, _iParentItemId, eItemsType_t.MenuItems, true, true, _eLang);
                    if (!dicExtras.ContainsKey(iExtraId))
                    {
                        MyExtra = new CExtra(_DBInterface);
                        MyExtra.iExtraId = Convert.ToInt16(iExtraId);
                        MyExtra.sDesc = "";
                        dicExtras.Add(iExtraId, MyExtra);
                    }
                }
                else if ((_iItemId > 0) && (iExtraId > 0) ) 
                {
                    LoadFromDB(_iItemId, Convert.ToInt16(iExtraId),_iParentItemId,eItemsType_t.MenuItems, true, true, _eLang);
                    if (!dicExtras.ContainsKey(iExtraId))
                    {
                        MyExtra = new CExtra(_DBInterface); 
                        MyExtra.iExtraId = Convert.ToInt16(iExtraId);
                        MyExtra.sDesc = "";
                        dicExtras.Add(iExtraId, MyExtra);
                    }
                }
                else if (iExtraId > 0)
                {
                    MyExtra = new CExtra(_DBInterface);
                    MyExtra.iExtraId = Convert.ToInt16(iExtraId);
                    MyExtra.sDesc = "";
                    dicExtras.Add(iExtraId, MyExtra);
                }
            }
            // Picks up whichever entry the branches above left: a loaded extra or a placeholder.
            if (dicExtras.ContainsKey(iExtraId))
            {
                MyExtra = dicExtras[iExtraId];
            }
            return MyExtra;
        }
        /// <summary>
        /// Barcode lookup strips every "~", tab and newline character and then does an exact,
        /// case-sensitive match; for example "~12345\n" becomes "12345". Carriage returns are kept.
        /// Unlike the id lookup it never reloads on a miss and returns null instead. A null
        /// argument throws on Replace.
        /// </summary>
        public CExtra GetExtraBy_sBarCode(string sBarCode)
        {
            if ((dicExtras.Count == 0) && (_iItemId > 0))
            {
                LoadFromDB(_iItemId, 0, _iParentItemId, eItemsType_t.MenuItems, true, true, _eLang);
            }
            CExtra MyExtra = null;
            sBarCode = sBarCode.Replace("~", "");
            sBarCode = sBarCode.Replace("\t", "");
            sBarCode = sBarCode.Replace("\n", "");
            if (dictBarCode.ContainsKey(sBarCode))
            {
                return dictBarCode[sBarCode];
            }
            return MyExtra;
        }
        /// <summary>
        /// Returns 0 for an empty map. Because the running maximum starts at 0, negative ids never
        /// raise it. This is a linear scan over a copied list on every read.
        /// </summary>
        public int iMaxExtraId
        {
            get
            {
                if ((dicExtras.Count == 0) && (_iItemId > 0))
                {
                    LoadFromDB(_iItemId, 0, _iParentItemId, eItemsType_t.MenuItems, true, true, _eLang);
                }
                int iMaxExtraId = 0;
                for (int i = 0; i < lstExtras.Count; i++)
                {
                    CExtra MyExtra = lstExtras[i];
                    if (MyExtra.iExtraId > iMaxExtraId)
                    {
                        iMaxExtraId = MyExtra.iExtraId;
                    }
                }
                return iMaxExtraId;
            }

        }
        /// <summary>
        /// These overloads pass the item id as the parent item id too, and they request neither
        /// profit centers nor price categories.
        /// </summary>
        public bool LoadFromDB(short iItemId, eLang_t eLang)
        {
            return LoadFromDB(iItemId, 0,iItemId, eItemsType_t.MenuItems, eLang);
        }
        public bool LoadFromDB(short iItemId, eItemsType_t eItemsType,eLang_t eLang)
        {
            return LoadFromDB(iItemId, 0,iItemId, eItemsType, eLang);
        }
        /// <summary>
        /// The filter type depends on the extra id: for example (5, 12, lang) loads one extra with
        /// ExtrasInner, while (5, 0, lang) loads the whole item with MenuItems.
        /// </summary>
        public bool LoadFromDB(short iItemId, short iExtraId, eLang_t eLang)
        {
            return LoadFromDB(iItemId, iExtraId,iItemId, iExtraId>0 ? eItemsType_t.ExtrasInner : eItemsType_t.MenuItems, eLang);
        }
        /// <summary>
        /// Both join flags are false here, so the profit-center and price-category joins are
        /// skipped and any such data left on existing extras from an earlier load stays as it was.
        /// </summary>
        public bool LoadFromDB(short iItemId, short iExtraId, short iParentItemId, eItemsType_t eItemsType,eLang_t eLang)
        {
            bool bWithProfitCenters = false;
            bool bWithPriceCategory = false;
            return LoadFromDB(iItemId, iExtraId, iParentItemId, eItemsType,bWithProfitCenters, bWithPriceCategory, eLang); 
        }
        /// <summary>
        /// Builds the maps from BCCache instead of the database. It differs from the database
        /// loader in several ways: it always clears first, sorts rows by description, takes the
        /// sub-department description and bon type from the cached department, and reads package
        /// data from separate header rows. It also attaches profit centers and price categories
        /// whatever the flags say, and it skips the department-treatment join. On success it still
        /// updates _dtLastLoad, which affects whether the next database load is quick.
        /// </summary>
        public bool LoadFromDB_ByCache(BCCache _Cache, short iItemId, short a_iExtraId, short iParentItemId, eItemsType_t eItemsType, bool bWithProfitCenters, bool bWithPriceCategory, eLang_t eLang)
        {
            CExtra MyExtra;

            Int32 iExtraId;
            Int32 i = 0;
            bool bSuccess = true;
            DateTime NowDate = dt.Now();
            bool bQuick = false;

            var dummy1 = _Cache.ExtrasDepartments.Get(iParentItemId);
            var dummy2 = _Cache.PackageLines.Get(iItemId);

            try
            {
                // bQuick is fixed to false in this method, so both maps are always emptied before
                // the rows are read.
                if (!bQuick)
                {
                    dicExtras.Clear();
                    dictBarCode.Clear();
                }

                List<bxItemExtrasPriceList> ltbl;
                // For a single extra, a one-element list holding that extra's cached row is built.
                // Otherwise the item's full cached list is used.
                if (a_iExtraId > 0)
                {
                    ltbl = new List<bxItemExtrasPriceList>();
                    ltbl.Add(_Cache.ItemExtrasPriceList.Get(iItemId, a_iExtraId));

                }
                else
                {
                    ltbl = _Cache.ItemExtrasPriceList.Get(iItemId);
                }

                // Rows are processed in description order, so when several extras share a barcode,
                // the one with the alphabetically first sDesc claims it in dictBarCode.
                ltbl = ltbl.OrderBy(o => o.sDesc).ToList();
                i = 0;
                foreach (bxItemExtrasPriceList dr in ltbl)
                {
                    i++;
                    iExtraId = dr.iExtraId;
                    // The maps were just cleared, so an existing entry is found here only when the
                    // same extra id appears twice in the cached rows. In that case the later row
                    // overwrites the earlier one's fields.
                    if (dicExtras.ContainsKey(iExtraId))
                    {
                        MyExtra = dicExtras[iExtraId];
                    }
                    else
                    {
                        MyExtra = new CExtra(_DBInterface);
                    }
                    MyExtra.iItemId = iItemId;
                    MyExtra.iExtraId = (short)dr.iExtraId;
                    MyExtra.eExtraType = (eExtraType_t)Convert.ToInt16(dr.iExtraType);
                    MyExtra.iDeptId = Convert.ToInt16(dr.iExtraType);
                    MyExtra.sDesc = dr.sDesc;
                    MyExtra.sDesc_1 = dr.sDesc_1;
                    MyExtra.eDebitType = (eDebitType_t)Convert.ToInt16(dr.iDebitType);
                    MyExtra.cPrice = dr.cPrice;
                    MyExtra.cChildPrice = dr.cChildPrice;
                    MyExtra.bActive = dr.bActive;
                    MyExtra.bIsActivity = dr.bIsJoinActivity;
                    MyExtra.cCost = dr.cCost;
                    MyExtra.bCostOnly = dr.bCostOnly;
                    MyExtra.cPropertyOwnerPercent = dr.cPropertyOwnerPercent;
                    MyExtra.iActivityDefaultDuiration = dr.iActivityDefaultDuiration;
                    MyExtra.bCPI = dr.bCPI;
                    MyExtra.bTuristNoVat = dr.bTuristNoVat;
                    MyExtra.iSubDeptId = dr.iSubDeptId;
                    // If this lookup yields null, reading sDesc throws and the outer catch makes
                    // the whole load return false, leaving the maps partly filled.
                    bxExtrasDepartments myDept = _Cache.ExtrasDepartments.Get(iParentItemId, dr.iSubDeptId);
                    MyExtra.sSubDeptDesc = (myDept.sDesc == null ? "" : myDept.sDesc);
                    MyExtra.sBarcode = dr.sBarcode;
                    MyExtra.iSort = dr.iSort;
                    MyExtra.cWeekendDiff = dr.cWeekendDiff;
                    MyExtra.sBonCookOptions = dr.sCookOptions;
                    MyExtra.iBonType = myDept.iBonType;
                    MyExtra.bFixedMenu = dr.bFixedMenu;
                    MyExtra.bNoCommissionToClerk = dr.bNoCommissionToClerk;
                    MyExtra.bTiming = dr.bTiming;
                    MyExtra.iFlag = dr.iFlag;
                    MyExtra.iStock = dr.iStock;
                    MyExtra.iDefaultQty = dr.iDefaultQty;
                    MyExtra.iPack_ExtraId = dr.iPack_ExtraId;
                    MyExtra.iPack_Qty = dr.iPack_Qty;
                    // SpaItems keeps only active extras whose sub-department is 7 or lies below 7
                    // in the department tree. Others are simply not added, since the map was
                    // cleared at the start.
                    if (eItemsType == eItemsType_t.SpaItems)
                    {
                        if (MyExtra.bActive)
                        {
                            Int16 iDeptId = -1;
                            bool bWorkDepartment = false;
                            if (_DeptsTree == null)
                            {
                                _DeptsTree = new CDeptsRelations(_DBInterface, iParentItemId, eLang);
                            }

                            iDeptId = MyExtra.iSubDeptId;
                            if (iDeptId == 7)
                            {
                                bWorkDepartment = true;
                            }
                            else
                            {
                                bWorkDepartment = _DeptsTree.IsSonOf(7, iDeptId);
                            }

                            if (bWorkDepartment)
                            {
                                if (dicExtras.ContainsKey(iExtraId))
                                {
                                    dicExtras[iExtraId] = MyExtra;
                                }
                                else
                                {
                                    dicExtras.Add(MyExtra.iExtraId, MyExtra);
                                }
                                // Only non-empty barcodes are indexed; a barcode already present
                                // keeps its earlier extra.
                                if ((MyExtra.sBarcode != null) && (MyExtra.sBarcode.Length > 0) && !dictBarCode.ContainsKey(MyExtra.sBarcode))
                                {
                                    dictBarCode.Add(MyExtra.sBarcode, MyExtra);
                                }
                            }
                        }
                    }
                    else if ((MyExtra.bActive) || (eItemsType == eItemsType_t.ExtrasInner) || (eItemsType == eItemsType_t.MenuItems))
                    {
                        // Inactive extras reach this check only for ExtrasInner and MenuItems. For
                        // a full SpaServices list, packages, coupon-debit extras and the PopMenu,
                        // PopUp, ExtraButton and Checkbox types are left out; a single-extra
                        // request (a_iExtraId not 0) keeps them.
                        if ((eItemsType != eItemsType_t.SpaServices) || (a_iExtraId != 0) || ((!MyExtra.bIsPackage) && (MyExtra.eDebitType != eDebitType_t.Coupon) && (MyExtra.eExtraType != eExtraType_t.PopMenu) && (MyExtra.eExtraType != eExtraType_t.PopUp) && (MyExtra.eExtraType != eExtraType_t.ExtraButton) && (MyExtra.eExtraType != eExtraType_t.Checkbox)))
                        {
                            if (dicExtras.ContainsKey(iExtraId))
                            {
                                dicExtras[iExtraId] = MyExtra;
                            }
                            else
                            {
                                dicExtras.Add(MyExtra.iExtraId, MyExtra);
                            }
                            if ((MyExtra.sBarcode != null) && (MyExtra.sBarcode.Length > 0) && !dictBarCode.ContainsKey(MyExtra.sBarcode))
                            {
                                dictBarCode.Add(MyExtra.sBarcode, MyExtra);
                            }
                        }
                    }
                }

                // Each join list covers the whole item, or is narrowed to the one extra when
                // a_iExtraId is positive. Join rows are applied only to extras that survived the
                // filters above.
                List<bxtblJoins> ltbl1 = a_iExtraId > 0 ? _Cache.tblJoins.Get(iItemId , eJoinType_t.CustomerMenu_Skins_ByCoupon, a_iExtraId) : _Cache.tblJoins.Get(iItemId, eJoinType_t.CustomerMenu_Skins_ByCoupon);
                List<bxtblJoins> ltbl2 = a_iExtraId > 0 ? _Cache.tblJoins.Get(iItemId, eJoinType_t.Menu_ProfitCenters_ByExtra, a_iExtraId) : _Cache.tblJoins.Get(iItemId, eJoinType_t.Menu_ProfitCenters_ByExtra);
                List<bxtblJoins> ltbl3 = a_iExtraId > 0 ? _Cache.tblJoins.Get(iItemId, eJoinType_t.Menu_PriceCategory_ByItApaExtras, a_iExtraId) : _Cache.tblJoins.Get(iItemId, eJoinType_t.Menu_PriceCategory_ByItApaExtras);
                List<bxtblJoins> ltbl4 = a_iExtraId > 0 ? _Cache.tblJoins.Get(iItemId, eJoinType_t.Menu_Treats_ByExtra, a_iExtraId) : _Cache.tblJoins.Get(iItemId, eJoinType_t.Menu_Treats_ByExtra);

                // For a single extra the list has one element, which may be null when that extra
                // has no package header; the loop below handles that.
                List<bxPackageHeader> ltbl5 = a_iExtraId > 0 ? null : _Cache.PackageHeader.Get(iItemId);
                if (a_iExtraId > 0)
                {
                    ltbl5 = new List<bxPackageHeader>();
                    ltbl5.Add(_Cache.PackageHeader.Get(iItemId, a_iExtraId));
                }

                foreach (bxPackageHeader dr in ltbl5)
                {
                    // A null header is skipped.
                    if ((dr != null) && dicExtras.ContainsKey(dr.iExtraId))
                    {
                        MyExtra = dicExtras[dr.iExtraId];
                    }
                    else
                    {
                        MyExtra = null;
                    }
                    if (MyExtra != null)
                    {
                        if (dr != null) //there are extras without packages at all
                        {
                            MyExtra.iPackageId = dr.iPackageId;
                            MyExtra.bPackageWithRoom = dr.bWithLina;
                            MyExtra.bPackageVirtual = dr.bVirtual;
                            MyExtra.bPackageDynamic = dr.bDynamic;
                            MyExtra.bPackageTicket = dr.bTicket;
                        }
                        // The total is rebuilt from zero and counts active lines only. For
                        // example, active lines of 50 and 20 plus an inactive line of 30 give 70.
                        if (MyExtra.iPackageId > 0)
                        {
                            MyExtra.cPrice_PackageLines = 0;
                            foreach (bxPackageLines drLines in _Cache.PackageLines.Get(iItemId, MyExtra.iPackageId))
                            {
                                if (drLines.bActive)
                                {
                                    MyExtra.cPrice_PackageLines += Convert.ToDecimal(drLines.cPrice);
                                }
                            }
                        }
                    }
                }

                // A join row marks its left-id extra as coupon-only. Rows whose extra is not in
                // the map are ignored.
                foreach (bxtblJoins drJntbl in ltbl1)
                {
                    iExtraId = drJntbl.iLeftId;
                    if (dicExtras.ContainsKey(iExtraId))
                    {
                        MyExtra = dicExtras[iExtraId];
                    }
                    else
                    {
                        MyExtra = null;
                    }
                    if (MyExtra != null)
                    {
                        MyExtra.bByCouponOnly = true;
                    }
                }
                // sText holds the percentage. Convert.ToDecimal parses it with the current
                // culture, and a text that cannot be parsed becomes 0 rather than failing the
                // load. Each row appends one profit center.
                foreach (bxtblJoins drJntbl in ltbl2)
                {
                    iExtraId = drJntbl.iLeftId;
                    if (dicExtras.ContainsKey(iExtraId))
                    {
                        MyExtra = dicExtras[iExtraId];
                    }
                    else
                    {
                        MyExtra = null;
                    }
                    if (MyExtra != null)
                    {
                        MyExtra.bProfitCenters = true;
                        decimal cendPercent = 0;
                        try
                        {
                            cendPercent = Convert.ToDecimal(drJntbl.sText);
                        }
                        catch (Exception ex)
                        {
                            cendPercent = 0;
                        }

                        if (MyExtra.lstProfitCenters == null)
                        {
                            MyExtra.lstProfitCenters = new List<CExtraProfitCenter>();
                        }
                        CExtraProfitCenter objProfitCenter = new CExtraProfitCenter();
                        objProfitCenter.iDeptId = (Int16)drJntbl.iRightId;
                        objProfitCenter.cPercent = cendPercent;
                        MyExtra.lstProfitCenters.Add(objProfitCenter);
                    }
                }
                // sText is "price;weekend price": for example "120;150" gives 120 and 150, "120"
                // gives 120 and 0. Because the catch resets only the price, "120;x" gives 0 and 0,
                // and so does a null text.
                foreach (bxtblJoins drJntbl in ltbl3)
                {
                    iExtraId = drJntbl.iLeftId;
                    if (dicExtras.ContainsKey(iExtraId))
                    {
                        MyExtra = dicExtras[iExtraId];
                    }
                    else
                    {
                        MyExtra = null;
                    }
                    if (MyExtra != null)
                    {
                        MyExtra.bPriceCategory = true;
                        decimal cendPrice = 0;
                        decimal cendPriceWE = 0;
                        try
                        {
                            string [] sPrices =drJntbl.sText.Split(Convert.ToChar(";"));
                            cendPrice = Convert.ToDecimal(sPrices[0]);
                            if (sPrices.Length > 1)
                            {
                                cendPriceWE = Convert.ToDecimal(sPrices[1]);
                            }
                            else
                            {
                                cendPriceWE = 0;
                            }
                        }
                        catch (Exception)
                        {
                            cendPrice = 0;
                        }

                        if (MyExtra.lstPriceCategorys == null)
                        {
                            MyExtra.lstPriceCategorys = new Dictionary<int, CExtraPriceCategory>();
                        }
                        CExtraPriceCategory objPriceCategory = new CExtraPriceCategory();
                        objPriceCategory.iCategoryId = (Int16)drJntbl.iRightId;
                        objPriceCategory.cPrice = cendPrice;
                        objPriceCategory.cWeekendPrice = cendPriceWE;
                        // Add throws for a second row with the same category id. The outer catch
                        // then makes the whole load return false.
                        MyExtra.lstPriceCategorys.Add(objPriceCategory.iCategoryId,objPriceCategory);
                    }
                }
                // The treat id is the join's right id unless sText is non-empty, in which case
                // sText is parsed as a long. A text that cannot be parsed, or a duplicate sKey
                // passed to Add, throws and fails the whole load.
                foreach (bxtblJoins drJntbl in ltbl4)
                {
                    iExtraId = drJntbl.iLeftId;
                    if (dicExtras.ContainsKey(iExtraId))
                    {
                        MyExtra = dicExtras[iExtraId];
                    }
                    else
                    {
                        MyExtra = null;
                    }
                    if (MyExtra != null)
                    {
                        if (MyExtra.lstTreats == null)
                        {
                            MyExtra.lstTreats = new Dictionary<string, CExtraTreat>();
                        }
                        CExtraTreat objTreat = new CExtraTreat();
                        objTreat.iTreatItemId = iItemId;

                        long iTreatId = drJntbl.iRightId;
                        if (!string.IsNullOrEmpty(drJntbl.sText))
                        {
                            iTreatId = long.Parse(drJntbl.sText);
                        }
                        objTreat.iTreatId = iTreatId;
                        MyExtra.lstTreats.Add(objTreat.sKey, objTreat);
                    }

                }
               
            }
            catch (Exception eException)
            {
                // Any exception ends the load with false. The maps keep whatever was built up to
                // that point, and _dtLastLoad is left unchanged.
                bSuccess = false;
            }

            if (bSuccess)
            {
                _dtLastLoad = NowDate;
            }
            return bSuccess;
        }
        /// <summary>
        /// The main database loader. When the last successful load is less than ten days old it
        /// runs in quick mode: nothing is cleared and every query passes _dtLastLoad as its
        /// since-date. Otherwise both maps are cleared and queries pass a fixed early date. For
        /// example, a last load three days ago gives quick mode, and after Clear it gives a full
        /// load.
        /// </summary>
        public bool LoadFromDB(short iItemId, short a_iExtraId, short iParentItemId, eItemsType_t eItemsType, bool bWithProfitCenters, bool bWithPriceCategory, eLang_t eLang)
        {


            CExtra MyExtra;
            Int32 iExtraId;
            Int32 i = 0;
            bool bSuccess = true;
            DateTime NowDate = dt.Now();
            bool bQuick = (_dtLastLoad> DateTime.Today.AddDays(-10));

            try
            {
                if (!bQuick)
                {
                    dicExtras.Clear();
                    dictBarCode.Clear();
                }
                ds = _DBInterface.dsExtraInfo(iItemId,a_iExtraId, (bQuick?_dtLastLoad:Convert.ToDateTime("2000-01-01")));
              
                // A null result or one with no tables gives zero iterations, and the load still
                // counts as a success.
                for (int iRow = 0; ((ds != null) && (ds.Tables.Count > 0) &&  (iRow < ds.Tables[0].Rows.Count)); iRow++)
                {
                    i = iRow;
                    dr = ds.Tables[0].Rows[i];
                    // In quick mode an existing CExtra is updated in place, so callers holding
                    // that object see the new values.
                    iExtraId = Convert.ToInt16(dr["iExtraId"]);
                    if (dicExtras.ContainsKey(iExtraId))
                    {
                        MyExtra = dicExtras[iExtraId];
                    }
                    else
                    {
                        MyExtra = new CExtra(_DBInterface);
                    }
                    MyExtra.iItemId = iItemId;
                    MyExtra.iExtraId = Convert.ToInt16(dr["iExtraId"]);
                    MyExtra.eExtraType = (eExtraType_t)Convert.ToInt16(dr["iExtraType"]);
                    MyExtra.iDeptId = Convert.ToInt16(dr["iExtraType"]);
                    MyExtra.sDesc = dr["sDesc"].ToString();
                    // A missing or unreadable sDesc_1 column is ignored, and the extra keeps its
                    // previous value.
                    try
                    {
                        MyExtra.sDesc_1 = dr["sDesc_1"].ToString();
                    }
                    catch
                    {
                    }
                    MyExtra.eDebitType = (eDebitType_t)Convert.ToInt16(dr["iDebitType"]);
                    MyExtra.cPrice = Convert.ToDecimal(dr["cPrice"]);
                    MyExtra.cChildPrice = Convert.ToDecimal(dr["cChildPrice"]);
                    MyExtra.bActive = Convert.ToBoolean(dr["bActive"]);
                    MyExtra.bIsActivity = Convert.ToBoolean(dr["bIsActivity"]);
                    MyExtra.cCost = Convert.ToDecimal(dr["cCost"]);
                    MyExtra.bCostOnly = Convert.ToBoolean(dr["bCostOnly"]);
                    MyExtra.cPropertyOwnerPercent = Convert.ToDecimal(dr["cPropertyOwnerPercent"]);
                    MyExtra.iPackageId = Convert.ToInt16(dr["iPackageId"]);
                    MyExtra.bPackageWithRoom = Convert.ToBoolean(dr["bPackageWithRoom"]);
                    MyExtra.bPackageVirtual = Convert.ToBoolean(dr["bPackageVirtual"]);
                    MyExtra.bPackageDynamic = Convert.ToBoolean(dr["bPackageDynamic"]);
                    MyExtra.bPackageTicket = Convert.ToBoolean(dr["bPackageTicket"]);
                    MyExtra.iActivityDefaultDuiration = Convert.ToInt16(dr["iActivityDefaultDuiration"]);
                    MyExtra.bCPI = Convert.ToBoolean(dr["bCPI"]);
                    MyExtra.bTuristNoVat = Convert.ToBoolean(dr["bTuristNoVat"]);
                    // Unlike the cache loader, this sums every package line without checking an
                    // active flag. A line whose cPrice cannot be converted, such as a DBNull, is
                    // skipped. If the package query returns no tables, indexing Tables[0] throws
                    // and fails the whole load.
                    if (MyExtra.iPackageId > 0)
                    {
                        MyExtra.cPrice_PackageLines = 0;
                        DataTable packageLines = _DBInterface.dsPackageLines(iItemId, MyExtra.iPackageId).Tables[0];
                        foreach (DataRow drLines in packageLines.Rows)
                        {
                            try
                            {
                                MyExtra.cPrice_PackageLines += Convert.ToDecimal(drLines["cPrice"]);

                            }
                            catch
                            {
                            }
                        }
                    }
                    MyExtra.iSubDeptId = Convert.ToInt16(dr["iSubDeptId"]);
                    MyExtra.sSubDeptDesc = dr["sSubDeptDesc"].ToString();
                    string sBarCode=dr["sBarcode"].ToString();
                    MyExtra.sBarcode = sBarCode;
                    MyExtra.iSort = Convert.ToInt16(dr["iSort"]);
                    MyExtra.cWeekendDiff = Convert.ToDecimal(dr["cWeekendDiff"]);
                    string sCookOptions = dr["sCookOptions"].ToString();
                    MyExtra.sBonCookOptions = sCookOptions;
                    MyExtra.iBonType = Convert.ToInt16(dr["iBonType"]);
                    MyExtra.bFixedMenu = Convert.ToBoolean(dr["bFixedMenu"]);
                    MyExtra.bNoCommissionToClerk = Convert.ToBoolean(dr["bNoCommissionToClerk"]);
                    MyExtra.bByCouponOnly = Convert.ToBoolean(dr["bByCouponOnly"]);
                    MyExtra.bTiming = Convert.ToBoolean(dr["bTiming"]);
                    MyExtra.bProfitCenters = Convert.ToBoolean(dr["bProfitCenters"]);
                    MyExtra.bPriceCategory = Convert.ToBoolean(dr["bPriceCategory"]);
                    MyExtra.iFlag = Convert.ToInt16(dr["iFlag"]);
                    MyExtra.iStock = Convert.ToInt16(dr["iStock"]);
                    MyExtra.iDefaultQty = Convert.ToInt16(dr["iDefaultQty"]);
                    MyExtra.iPack_ExtraId = Convert.ToInt16(dr["iPack_ExtraId"]);
                    MyExtra.iPack_Qty = Convert.ToInt16(dr["iPack_Qty"]);
                    MyExtra.iSurveyId = Convert.ToInt16(dr["iSurveyId"]);
                    MyExtra.iMaxAge = Convert.ToInt16(dr["iMaxAge"]);
                    // Here, unlike the cache loader, extras that fail the SpaItems test are
                    // removed from the map. This lets a quick load drop an extra that became
                    // inactive or left the department.
                    if (eItemsType == eItemsType_t.SpaItems)
                    {
                        if (MyExtra.bActive)
                        {
                            Int16 iDeptId = -1;
                            bool bWorkDepartment = false;
                            if (_DeptsTree == null)
                            {
                                _DeptsTree = new CDeptsRelations(_DBInterface, iParentItemId, eLang);
                            }

                            iDeptId = MyExtra.iSubDeptId;
                            if (iDeptId == 7)
                            {
                                bWorkDepartment = true;
                            }
                            else
                            {
                                bWorkDepartment = _DeptsTree.IsSonOf(7, iDeptId);
                            }

                            if (bWorkDepartment)
                            {
                                if (dicExtras.ContainsKey(iExtraId))
                                {
                                    dicExtras[iExtraId]= MyExtra;
                                }
                                else
                                {
                                    dicExtras.Add(MyExtra.iExtraId, MyExtra);
                                }
                                if ((MyExtra.sBarcode != null) && (MyExtra.sBarcode.Length > 0) && !dictBarCode.ContainsKey(MyExtra.sBarcode))
                                {
                                    dictBarCode.Add(MyExtra.sBarcode, MyExtra);
                                }
                            }
                            else
                            {
                                dicExtras.Remove(iExtraId);
                            }
                        }
                        else
                        {
                            dicExtras.Remove(iExtraId);
                        }
                    }
                    else if ((MyExtra.bActive)||(eItemsType==eItemsType_t.ExtrasInner)||(eItemsType==eItemsType_t.MenuItems) )
                    {
                        // Because MyExtra came from the map when it was present, its fields have
                        // already been overwritten above. Failing these checks neither removes it
                        // nor undoes those changes.
                        if ((eItemsType != eItemsType_t.SpaServices) || (a_iExtraId != 0) || ((!MyExtra.bIsPackage) && (MyExtra.eDebitType != eDebitType_t.Coupon) && (MyExtra.eExtraType != eExtraType_t.PopMenu) &&(MyExtra.eExtraType != eExtraType_t.PopUp) && (MyExtra.eExtraType != eExtraType_t.ExtraButton) && (MyExtra.eExtraType != eExtraType_t.Checkbox)))
                        {
                            if (dicExtras.ContainsKey(iExtraId))
                            {
                                dicExtras[iExtraId]= MyExtra;
                            }
                            else
                            {
                                dicExtras.Add(MyExtra.iExtraId, MyExtra);
                            }
                            if ((MyExtra.sBarcode != null) && (MyExtra.sBarcode.Length>0) && !dictBarCode.ContainsKey(MyExtra.sBarcode))
                            {
                                dictBarCode.Add(MyExtra.sBarcode, MyExtra);
                            }
                        }
                    }
                }

                {
                    // Two coupon join types are applied, and each one can only set bByCouponOnly
                    // to true on top of the value read from the extra's own row. In quick mode
                    // only joins returned for the since-date are read.
                    DataView dv = _DBInterface.dvTblJoin_ByLeftId(iItemId,eJoinType_t.Menu_ByCoupon,a_iExtraId, (bQuick ? _dtLastLoad : Convert.ToDateTime("2000-01-01")));
                    for (int j = 0; j < dv.Count; j++)
                    {
                        DataRowView drJntbl = dv[j];
                        Int32 iJoinType= Convert.ToInt32(drJntbl["iJoinType"]);
                        iExtraId = Convert.ToInt16(drJntbl["iLeftId"]);
                        if ((dicExtras.ContainsKey(iExtraId)))
                        {
                            MyExtra = dicExtras[iExtraId];
                        }
                        else
                        {
                            MyExtra = null;
                        }
                        if (MyExtra != null)
                        {
                            MyExtra.bByCouponOnly = true;
                        }
                    }
                    dv = _DBInterface.dvTblJoin_ByLeftId(iItemId, eJoinType_t.Menu_ByCoupons, a_iExtraId, (bQuick ? _dtLastLoad : Convert.ToDateTime("2000-01-01")));
                    for (int j = 0; j < dv.Count; j++)
                    {
                        DataRowView drJntbl = dv[j];
                        Int32 iJoinType= Convert.ToInt32(drJntbl["iJoinType"]);
                        iExtraId = Convert.ToInt16(drJntbl["iLeftId"]);
                        if ((dicExtras.ContainsKey(iExtraId)))
                        {
                            MyExtra = dicExtras[iExtraId];
                        }
                        else
                        {
                            MyExtra = null;
                        }
                        if (MyExtra != null)
                        {
                            MyExtra.bByCouponOnly = true;
                        }
                    }
                    // Each join row appends a new profit center; nothing already in the list is
                    // removed or replaced.
                    if (bWithProfitCenters)
                    {
                        dv = _DBInterface.dvTblJoin_ByLeftId(iItemId, eJoinType_t.Menu_ProfitCenters_ByExtra, a_iExtraId, (bQuick ? _dtLastLoad : Convert.ToDateTime("2000-01-01")));
                        foreach (DataRowView drJntbl in dv)
                        {
                            iExtraId = Convert.ToInt16(drJntbl["iLeftId"]);
                            if ((dicExtras.ContainsKey(iExtraId)))
                            {
                                MyExtra = dicExtras[iExtraId];
                            }
                            else
                            {
                                MyExtra = null;
                            }
                            if (MyExtra != null)
                            {
                                decimal cendPercent = 0;
                                try
                                {
                                    cendPercent = Convert.ToDecimal(drJntbl["sText"]);
                                }
                                catch (Exception ex)
                                {
                                    cendPercent = 0;
                                }
                                Int16 iDeptId = Convert.ToInt16(drJntbl["iRightId"]);

                                if (MyExtra.lstProfitCenters == null)
                                {
                                    MyExtra.lstProfitCenters = new List<CExtraProfitCenter>();
                                }
                                CExtraProfitCenter objProfitCenter = new CExtraProfitCenter();
                                objProfitCenter.iDeptId = iDeptId;
                                objProfitCenter.cPercent = cendPercent;
                                MyExtra.lstProfitCenters.Add(objProfitCenter);
                            }
                        }
                    }
                    if (bWithPriceCategory)
                    {
                        dv = _DBInterface.dvTblJoin_ByLeftId(iItemId, eJoinType_t.Menu_PriceCategory_ByItApaExtras, a_iExtraId, (bQuick ? _dtLastLoad : Convert.ToDateTime("2000-01-01")));
                        foreach (DataRowView drJntbl in dv)
                        {
                            iExtraId = Convert.ToInt16(drJntbl["iLeftId"]);
                            if ((dicExtras.ContainsKey(iExtraId)))
                            {
                                MyExtra = dicExtras[iExtraId];
                            }
                            else
                            {
                                MyExtra = null;
                            }
                            if (MyExtra != null)
                            {
                                decimal cendPrice = 0;
                                decimal cendPriceWE = 0;
                                try
                                {
                                    // A DBNull sText becomes an empty string, which fails to parse
                                    // and gives a price of 0. The parsing otherwise works the same
                                    // as in the cache loader, including "120;x" giving 0 and 0.
                                    string [] sPrices= drJntbl["sText"].ToString().Split(Convert.ToChar(";"));
                                    cendPrice = Convert.ToDecimal(sPrices[0]);
                                    if (sPrices.Length > 1)
                                    {
                                        cendPriceWE = Convert.ToDecimal(sPrices[1]);
                                    }
                                    else
                                    {
                                        cendPriceWE = 0;
                                    }
                                }
                                catch (Exception)
                                {
                                    cendPrice = 0;
                                }
                                Int16 iCategoryId = Convert.ToInt16(drJntbl["iRightId"]);
                                if (MyExtra.lstPriceCategorys == null)
                                {
                                    MyExtra.lstPriceCategorys = new Dictionary<int, CExtraPriceCategory>();
                                }
                                CExtraPriceCategory objPriceCategory = new CExtraPriceCategory();
                                objPriceCategory.iCategoryId = iCategoryId;
                                objPriceCategory.cPrice = cendPrice;
                                objPriceCategory.cWeekendPrice = cendPriceWE;
                                // A category that is already there is replaced, for example when a
                                // quick load returns a changed join for an extra whose categories
                                // were loaded before.
                                MyExtra.lstPriceCategorys[objPriceCategory.iCategoryId] = objPriceCategory;
                            }
                        }
                    }
                    // These treatments record the item itself as iTreatItemId. The
                    // department-treatment join below records the parent item id instead.
                    dv = _DBInterface.dvTblJoin_ByLeftId(iItemId, eJoinType_t.Menu_Treats_ByExtra, a_iExtraId, (bQuick ? _dtLastLoad : Convert.ToDateTime("2000-01-01")));
                    foreach (DataRowView drJntbl in dv)
                    {
                        iExtraId = Convert.ToInt16(drJntbl["iLeftId"]);
                        if ((dicExtras.ContainsKey(iExtraId)))
                        {
                            MyExtra = dicExtras[iExtraId];
                        }
                        else
                        {
                            MyExtra = null;
                        }
                        if (MyExtra != null)
                        {
                            long iTreatId = Convert.ToInt64(drJntbl["iRightId"]);
                            if (!string.IsNullOrEmpty(drJntbl["sText"].ToString())) {
                                // long.Parse throws on non-numeric text, and the outer catch then
                                // fails the whole load.
                                iTreatId = long.Parse(drJntbl["sText"].ToString());
                            }
                            if (MyExtra.lstTreats == null)
                            {
                                MyExtra.lstTreats = new Dictionary<string, CExtraTreat>();
                            }
                            CExtraTreat objTreat = new CExtraTreat();
                            objTreat.iTreatItemId = iItemId;
                            objTreat.iTreatId = iTreatId;
                            // Treatment keys are unique for each extra; a repeated key replaces
                            // the earlier entry.
                            MyExtra.lstTreats[objTreat.sKey] = objTreat;
                        }
                    }
                    // The department-treatment join is read here in the database loader only;
                    // LoadFromDB_ByCache does not read it.
                    dv = _DBInterface.dvTblJoin_ByLeftId(iItemId, eJoinType_t.DeptSpaTreats_ByExtra, a_iExtraId, (bQuick ? _dtLastLoad : Convert.ToDateTime("2000-01-01")));
                    foreach (DataRowView drJntbl in dv)
                    {
                        iExtraId = Convert.ToInt16(drJntbl["iLeftId"]);
                        if ((dicExtras.ContainsKey(iExtraId)))
                        {
                            MyExtra = dicExtras[iExtraId];
                        }
                        else
                        {
                            MyExtra = null;
                        }
                        if (MyExtra != null)
                        {
                            long iTreatId = Convert.ToInt64(drJntbl["iRightId"]);
                            if (!string.IsNullOrEmpty(drJntbl["sText"].ToString()))
                            {
                                iTreatId = long.Parse(drJntbl["sText"].ToString());
                            }
                            if (MyExtra.lstTreats == null)
                            {
                                MyExtra.lstTreats = new Dictionary<string, CExtraTreat>();
                            }
                            CExtraTreat objTreat = new CExtraTreat();
                            objTreat.iTreatItemId = iParentItemId;
                            objTreat.iTreatId = iTreatId;
                            MyExtra.lstTreats[objTreat.sKey] = objTreat;
                        }
                    }

                }
            }
            catch (Exception eException)
            {
                // Any exception, including a failed parse or a missing column, returns false.
                // Changes already applied stay in place, and _dtLastLoad is not advanced, so the
                // next load repeats the same since-date.
                bSuccess = false;
            }

            if (bSuccess)
            {
                // The stored time is the one taken before the queries ran. The next quick load
                // therefore asks from the moment this load began, not from when it finished.
                _dtLastLoad = NowDate;
            }
            return bSuccess;

        }
    }
}
