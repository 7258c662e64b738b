/*
 * Collects income report lines for one item and a date range into the shared lstStatLines list
 * from three sources read through _DBInterface: room charges, room extras and reservation extras.
 * CStat3.Fill_AsIs turns each source's dataset into CStat2_AddsLine_AsIs rows. Those rows are
 * filtered by branch and agent (room rows also by status and order), split across each extra's
 * profit centers, and turned into CStatLine objects by Process_Extra. The three shorter overloads
 * only fill in default arguments and forward down the chain to the full one. Each source runs in
 * its own try block, so a failure in one returns false while earlier lines stay and later sources
 * still run.
 */
using EldeTro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace GalvaRix
{
    //
    // Summary:
    //     Support statistical calculation manipulation and output disply
    public partial class CStat2
    {
        /// <summary>
        /// Forwards with iExtraId 0. Because 0 passes the iExtraId &lt;= 0 test in the full
        /// overload, room rows are loaded and counted along with both extras sources.
        /// </summary>
        public bool FillStatLines(eFillSource_t eFillSource, Int16 a_iItemId, Int16 a_iItemBranchId, DateTime _dtStart, DateTime _dtEnd, cStat2_ReportType_e eReportType, bool bRptPropOwner, bool bIgnoreProfitCenters, bool bIncludeCancelaed, bool bByPackages, int iOrderId)
        {
            Int16 iExtraId = 0;

            return FillStatLines(eFillSource, a_iItemId, a_iItemBranchId, _dtStart, _dtEnd, eReportType, bRptPropOwner, bIgnoreProfitCenters, bIncludeCancelaed, bByPackages, iOrderId, iExtraId);
        }



        /// <summary>
        /// Forwards with iAgentId 0, which turns the agent filter off, since every agent test below
        /// passes when iAgentId &lt;= 0.
        /// </summary>
        public bool FillStatLines(eFillSource_t eFillSource, Int16 a_iItemId, Int16 a_iItemBranchId, DateTime _dtStart, DateTime _dtEnd, cStat2_ReportType_e eReportType, bool bRptPropOwner, bool bIgnoreProfitCenters, bool bIncludeCancelaed, bool bByPackages, int iOrderId, Int16 iExtraId)
        {
            Int16 iAgentId = 0;

            return this.FillStatLines(eFillSource, a_iItemId, a_iItemBranchId, _dtStart, _dtEnd, eReportType, bRptPropOwner, bIgnoreProfitCenters, bIncludeCancelaed, bByPackages, iOrderId, iExtraId, iAgentId);
        }


        /// <summary>
        /// Forwards with the fixed time point parsed on the next line, which the full overload
        /// passes unchanged into each of its dataset queries.
        /// </summary>
        public bool FillStatLines(eFillSource_t eFillSource, Int16 a_iItemId, Int16 a_iItemBranchId, DateTime _dtStart, DateTime _dtEnd, cStat2_ReportType_e eReportType, bool bRptPropOwner, bool bIgnoreProfitCenters, bool bIncludeCancelaed, bool bByPackages, int iOrderId, Int16 iExtraId, Int16 iAgentId)
        {
            DateTime dtNull = Convert.ToDateTime("2001-01-01");

            return this.FillStatLines(eFillSource, a_iItemId, a_iItemBranchId, _dtStart, _dtEnd, dtNull, eReportType, bRptPropOwner, bIgnoreProfitCenters, bIncludeCancelaed, bByPackages, iOrderId, iExtraId, iAgentId);
        }

        /// <summary>
        /// Appends lines to lstStatLines and never clears it, so repeated calls on one instance
        /// accumulate lines. The return value only reports whether every step ran without throwing.
        /// </summary>
        public bool FillStatLines(eFillSource_t eFillSource, Int16 a_iItemId, Int16 a_iItemBranchId, DateTime _dtStart, DateTime _dtEnd, DateTime dtTimePoint, cStat2_ReportType_e eReportType, bool bRptPropOwner, bool bIgnoreProfitCenters, bool bIncludeCancelaed, bool bByPackages, int iOrderId, Int16 iExtraId , Int16 iAgentId )
        {
            bool bRet = true;

            CStatLine stLine = null;

            DataSet lds = null;

            // stItemTmp carries only the item id. Its bHeadOffice goes to every query as the CItem
            // constructor leaves it.
            CItem stItemTmp = new CItem(_DBInterface);
            stItemTmp.iItemId = a_iItemId;

            // _Items is created lazily and kept in the field, so later calls reuse the same cache
            // for the sub-item, extra, meal and VAT lookups below.
            if (_Items == null)
            {
                _Items = new CItems(_DBInterface, _eLang);
            }

            // For the default fill source the VAT flag comes from the item's stored parameter,
            // compared against the string that true.ToString() yields ("True"). Any other source
            // forces reports without VAT.
            if (eFillSource == default(eFillSource_t))
            {
                _bRptsWithNoVat = _DBInterface.GetParam(stItemTmp.iItemId, "bRptsWithNoVat") == true.ToString();
            }
            else
            {
                _bRptsWithNoVat = true;
            }




            // _CurrExtra stays null through the room loop and is set per row only in the two
            // extras loops.
            CExtra _CurrExtra = null;

            // -99 is a flag, not an extra id. It sets bCountIncomeExtras, which stops room rows
            // from being counted, and is then reset so the extras queries receive 0. Example:
            // iExtraId -99 gives bCountIncomeExtras true and iExtraId 0 for the queries below.
            bool bCountIncomeExtras = iExtraId == -99;

            if (iExtraId == -99)
            {
                iExtraId = 0;
            }

            try
            {
                CStat3 NewCStat2 = new CStat3();

                List<CStat2_AddsLine_AsIs> lstAddsLine_AsIs = null;
                // Room rows are counted only for a plain call. The -99 flag or a positive extra id
                // leaves the room list empty.
                if (bCountIncomeExtras == false && iExtraId <= 0)
                {
                    lds = _DBInterface.dsRptIncome_Lina(stItemTmp.iItemId, stItemTmp.bHeadOffice, eReportType, _dtStart, _dtEnd, dtTimePoint, bByPackages, bIncludeCancelaed, bIgnoreProfitCenters, iExtraId, iOrderId);

                    lstAddsLine_AsIs = NewCStat2.Fill_AsIs(lds, eCStat3_LineSource_t.Room);
                }
                else
                {
                    // The branch filter still reads the room rows for each reservation extra's
                    // sub-item, so they are loaded (for every extra) without being counted.
                    if (a_iItemBranchId > 0)
                    {
                        lds = _DBInterface.dsRptIncome_Lina(stItemTmp.iItemId, stItemTmp.bHeadOffice, eReportType, _dtStart, _dtEnd, dtTimePoint, bByPackages, bIncludeCancelaed, bIgnoreProfitCenters, 0, iOrderId);
                    }
                    lstAddsLine_AsIs = new List<CStat2_AddsLine_AsIs>();
                }



                
                    // Both extras sources are loaded on every path with the possibly reset
                    // iExtraId, whether or not room rows are counted.
                    DataSet ldsExtras = _DBInterface.dsRptIncome_RoomExtras(stItemTmp.iItemId, stItemTmp.bHeadOffice, eReportType, _dtStart, _dtEnd, dtTimePoint, bByPackages,bIncludeCancelaed,bIgnoreProfitCenters, iExtraId, iOrderId);
                    List<CStat2_AddsLine_AsIs> lstAddsLine_AsIs_Room = NewCStat2.Fill_AsIs(ldsExtras, eCStat3_LineSource_t.RoomExtra);
                
                    DataSet ldsResExtras = _DBInterface.dsRptIncome_ResExtras(stItemTmp.iItemId, stItemTmp.bHeadOffice, eReportType, _dtStart, _dtEnd, dtTimePoint, bByPackages, bIncludeCancelaed, bIgnoreProfitCenters, iExtraId, iOrderId);
                    List<CStat2_AddsLine_AsIs> lstAddsLine_AsIs_Res = NewCStat2.Fill_AsIs(ldsResExtras, eCStat3_LineSource_t.ResExtra);

                    try
                    {
                        if (bCountIncomeExtras == false)
                        {
                            // Each room row must pass four filters in order: its sub-item's
                            // branch, the agent, the status (1 unless cancelled rows are
                            // included), and a positive order id that is not house use.
                            foreach (CStat2_AddsLine_AsIs stLineTmp in lstAddsLine_AsIs)
                            {
                                // With a_iItemBranchId <= 0 the short-circuit skips the sub-item
                                // lookup entirely.
                                if (a_iItemBranchId <= 0 || _Items[stLineTmp.iItemId].SubItems.GetSI(stLineTmp.iSubItemId).iItemBranchId == a_iItemBranchId)
                                {

                                    if (iAgentId <= 0 || stLineTmp.iAgentId == iAgentId)
                                    {
                                        if (bIncludeCancelaed || (!bIncludeCancelaed && stLineTmp.iStatus == 1))
                                        {
                                            if (stLineTmp.iOrderId > 0 && stLineTmp.bHouseUse == false)
                                            {
                                                // Room lines are never split by profit center. Each
                                                // one always gets 100 percent, department 17 and the
                                                // still-null _CurrExtra.
                                                decimal cProfitCenterPercent = 100;
                                                Int16 iDeptId = 17;

                                                stLine = Process_Extra(eCStat3_LineSource_t.Room, stItemTmp,
                                                    stItemTmp.iItemId, _dtStart, _dtEnd, stLineTmp, bByPackages, bRptPropOwner
                                                    , iDeptId, cProfitCenterPercent, _CurrExtra, eReportType);

                                                // Only when the item's flag is set does
                                                // SaparateRoomAndMeals rework stLine by ref. It uses
                                                // the item's three default in-price meals, its
                                                // extras, its price-list VAT mode, the VAT flag set
                                                // above and the item's VAT rate.
                                                if (_Items[stItemTmp.iItemId].bRptIncome_SaparateRoomAndMeals == true)
                                                {
                                                    SaparateRoomAndMeals(stItemTmp, ref stLine, _Items[stItemTmp.iItemId].iDefaultInPriceMeal_1, _Items[stItemTmp.iItemId].iDefaultInPriceMeal_2, _Items[stItemTmp.iItemId].iDefaultInPriceMeal_3, _Items[stItemTmp.iItemId].Extras, _Items[stItemTmp.iItemId].eExtrasPriceListIncVat, _bRptsWithNoVat, _Items[stItemTmp.iItemId].cVat, stLineTmp);
                                                    
                                                }

                                                // stLine is reset after each add, so the shared
                                                // variable never keeps a reference to a line already
                                                // in the list.
                                                lstStatLines.Add(stLine);
                                                stLine = null;

                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure here stops the remaining room rows but keeps the lines already
                        // added, and both extras sections still run.
                        bRet = false;
                    }

                    try
                    {
                        foreach (CStat2_AddsLine_AsIs stLineTmp in lstAddsLine_AsIs_Room)
                        {
                            // An extra id missing from the item's list gets a fresh CExtra, so
                            // _CurrExtra is non-null below and supplies whatever department and
                            // profit centers a new CExtra holds.
                            _CurrExtra = _Items[stLineTmp.iItemId].Extras.GetExtraBy_iExtraId(stLineTmp.iExtraId);
                            if (_CurrExtra == null)
                            {
                                _CurrExtra = new CExtra(_DBInterface);
                            }

                            if (a_iItemBranchId <= 0 || _Items[stLineTmp.iItemId].SubItems.GetSI(stLineTmp.iSubItemId).iItemBranchId == a_iItemBranchId)
                            {
                                if (iAgentId <= 0 || stLineTmp.iAgentId == iAgentId)
                                {
                                    // The row becomes one line per profit center of its extra, or
                                    // a single line when bIgnoreProfitCenters is set or the extra
                                    // has no centers. Example: an extra with centers of 60 and 40
                                    // percent yields two lines, each carrying its own percent and
                                    // department.
                                    for (int iProfitCenterNum = 0; iProfitCenterNum < (_CurrExtra == null || bIgnoreProfitCenters || _CurrExtra.lstProfitCenters == null || _CurrExtra.lstProfitCenters.Count == 0 ? 1 : _CurrExtra.lstProfitCenters.Count); iProfitCenterNum++)
                                    {
                                        decimal cProfitCenterPercent;
                                        Int16 iDeptId = 0;

                                        if (bIgnoreProfitCenters || _CurrExtra.lstProfitCenters == null || _CurrExtra.lstProfitCenters.Count == 0)
                                        {
                                            cProfitCenterPercent = 100;
                                            // Without profit centers, a nonzero sub-department
                                            // wins. Example: iDeptId 3 with iSubDeptId 0 gives 3,
                                            // and with iSubDeptId 8 gives 8.
                                            iDeptId = (_CurrExtra.iSubDeptId == 0 ? _CurrExtra.iDeptId : _CurrExtra.iSubDeptId);
                                        }
                                        else
                                        {
                                            cProfitCenterPercent = _CurrExtra.lstProfitCenters[iProfitCenterNum].cPercent;
                                            iDeptId = _CurrExtra.lstProfitCenters[iProfitCenterNum].iDeptId;
                                        }


                                        // Coupon types are loaded at most once into the shared
                                        // lstCouponTypes field, on the first coupon row met, and
                                        // reused by later rows and later calls.
                                        if (stLineTmp.bCoupon)
                                        {
                                            if (lstCouponTypes == null)
                                            {
                                                lstCouponTypes = _DBInterface.dicCouponTypes(stItemTmp.iItemId, 0);
                                            }
                                        }


                                        stLine = Process_Extra(eCStat3_LineSource_t.RoomExtra, stItemTmp,
                                            stItemTmp.iItemId, _dtStart, _dtEnd, stLineTmp, bByPackages, bRptPropOwner,
                                              iDeptId, cProfitCenterPercent
                                            , _CurrExtra
                                            , eReportType);
                                        // When packages are not reported as a whole, a package
                                        // header's own line is computed but dropped, and its
                                        // component lines are added instead. Every other line is
                                        // added as is.
                                        if (bByPackages == false && stLineTmp.bIsPackageHeader == true && stLineTmp.PackageLines != null)
                                        {
                                            // Components are expanded only on the header's first
                                            // profit center pass, so each appears once. On any
                                            // later pass for a header, nothing is added.
                                            if (iProfitCenterNum == 0)
                                            foreach (CStat2_AddsLine_AsIs stPackageLineTmp in stLineTmp.PackageLines.Values)
                                            {
                                                // Each component is looked up and split by its own
                                                // extra's profit centers, not by the header's.
                                                CExtra _PackageCurrExtra = _Items[stPackageLineTmp.iItemId].Extras.GetExtraBy_iExtraId(stPackageLineTmp.iExtraId);
                                                if (_PackageCurrExtra == null)
                                                {
                                                    _PackageCurrExtra = new CExtra(_DBInterface);
                                                }
                                                for (int iPackageProfitCenterNum = 0; iPackageProfitCenterNum < (_PackageCurrExtra == null || bIgnoreProfitCenters || _PackageCurrExtra.lstProfitCenters == null || _PackageCurrExtra.lstProfitCenters.Count == 0 ? 1 : _PackageCurrExtra.lstProfitCenters.Count); iPackageProfitCenterNum++)
                                                {
                                                    Int16 iPackageDeptId = 0;

                                                    if (bIgnoreProfitCenters || _PackageCurrExtra.lstProfitCenters == null || _PackageCurrExtra.lstProfitCenters.Count == 0)
                                                    {
                                                        // cProfitCenterPercent is reused here for the
                                                        // component. The header's value is not needed again,
                                                        // since the header line is dropped.
                                                        cProfitCenterPercent = 100;
                                                        iPackageDeptId = (_PackageCurrExtra.iSubDeptId == 0 ? _PackageCurrExtra.iDeptId : _PackageCurrExtra.iSubDeptId);
                                                    }
                                                    else
                                                    {
                                                        cProfitCenterPercent = _PackageCurrExtra.lstProfitCenters[iPackageProfitCenterNum].cPercent;
                                                        iPackageDeptId = _PackageCurrExtra.lstProfitCenters[iPackageProfitCenterNum].iDeptId;
                                                    }


                                                    // The coupon test reads the header's flag, so a
                                                    // coupon header loads coupon types on behalf of its
                                                    // components.
                                                    if (stLineTmp.bCoupon)
                                                    {
                                                        if (lstCouponTypes == null)
                                                        {
                                                            lstCouponTypes = _DBInterface.dicCouponTypes(stItemTmp.iItemId, 0);
                                                        }
                                                    }

                                                    stLine = Process_Extra(eCStat3_LineSource_t.RoomExtra, stItemTmp,
                                                                          stItemTmp.iItemId, _dtStart, _dtEnd, stPackageLineTmp, bByPackages, bRptPropOwner,
                                                              iPackageDeptId, cProfitCenterPercent
                                                            , _PackageCurrExtra
                                                            , eReportType);

                                                    lstStatLines.Add(stLine);
                                                    stLine = null;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            lstStatLines.Add(stLine);
                                            stLine = null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e2)
                    {
                        // As above, a failure ends only this section. Lines added so far remain,
                        // and the reservation extras still run.
                        bRet = false;
                    }


                    try
                    {
                        foreach (CStat2_AddsLine_AsIs stLineTmp in lstAddsLine_AsIs_Res)
                        {
                            _CurrExtra = _Items[stLineTmp.iItemId].Extras.GetExtraBy_iExtraId(stLineTmp.iExtraId);
                            if (_CurrExtra == null)
                            {
                                _CurrExtra = new CExtra(_DBInterface);
                            }

                            // Under a branch filter, reservation extra rows are matched to a
                            // branch through the room rows in lds that share their item and order
                            // id. Rows with iResMode 7 are skipped outright.
                            if (a_iItemBranchId > 0)
                            {
                                if (stLineTmp.iResMode == 7)
                                {
                                    continue;
                                }

                                // iSubItemId stays 0 when no room row matches, and when several
                                // match the last one wins. Any read error, such as a missing table
                                // or column, is swallowed and keeps what was found so far.
                                int iSubItemId = 0;
                                try
                                {
                                    if (lds != null)
                                    {
                                        foreach (DataRow ldr in lds.Tables[0].Rows)
                                        {
                                            if (Convert.ToInt16(ldr["iItemId"]) == stLineTmp.iItemId && Convert.ToInt32(ldr["iOrderId"]) == stLineTmp.iOrderId)
                                            {
                                                iSubItemId = Convert.ToInt32(ldr["iSubItemId"]);
                                            }
                                        }
                                    }
                                }
                                catch
                                {


                                }


                                // The row is dropped unless the sub-item found, or sub-item 0 when
                                // none was found, belongs to the requested branch.
                                if (_Items[stLineTmp.iItemId].SubItems.GetSI(iSubItemId).iItemBranchId != a_iItemBranchId)
                                {
                                    continue;
                                }
                            }



                            // Unlike room rows, extras rows get no status, order-id or house-use
                            // filter here; only the agent filter applies.
                            if (iAgentId <= 0 || stLineTmp.iAgentId == iAgentId)
                            {
                                // This is the same profit center split as for room extras. The
                                // bound can skip the null test because _CurrExtra was made
                                // non-null above.
                                for (int iProfitCenterNum = 0; iProfitCenterNum < (bIgnoreProfitCenters || _CurrExtra.lstProfitCenters == null || _CurrExtra.lstProfitCenters.Count == 0 ? 1 : _CurrExtra.lstProfitCenters.Count); iProfitCenterNum++)
                                {
                                    decimal cProfitCenterPercent;
                                    Int16 iDeptId = 0;

                                    if (bIgnoreProfitCenters || _CurrExtra.lstProfitCenters == null || _CurrExtra.lstProfitCenters.Count == 0)
                                    {
                                        cProfitCenterPercent = 100;
                                        iDeptId = (_CurrExtra.iSubDeptId == 0 ? _CurrExtra.iDeptId : _CurrExtra.iSubDeptId);
                                    }
                                    else
                                    {
                                        cProfitCenterPercent = _CurrExtra.lstProfitCenters[iProfitCenterNum].cPercent;
                                        iDeptId = _CurrExtra.lstProfitCenters[iProfitCenterNum].iDeptId;
                                    }


                                    if (stLineTmp.bCoupon)
                                    {
                                        if (lstCouponTypes == null)
                                        {
                                            lstCouponTypes = _DBInterface.dicCouponTypes(stItemTmp.iItemId, 0);
                                        }
                                    }


                                    stLine = Process_Extra(eCStat3_LineSource_t.ResExtra, stItemTmp,
                                      stItemTmp.iItemId, _dtStart, _dtEnd, stLineTmp, bByPackages, bRptPropOwner,
                                      iDeptId, cProfitCenterPercent
                                    , _CurrExtra
                                    , eReportType);

                                    // Package headers expand as in the room extras loop.
                                    // Components are added once, on the first profit center pass,
                                    // and the header line itself is not added.
                                    if (bByPackages == false && stLineTmp.bIsPackageHeader == true && stLineTmp.PackageLines != null)
                                    {
                                        if (iProfitCenterNum == 0)
                                        foreach (CStat2_AddsLine_AsIs stPackageLineTmp in stLineTmp.PackageLines.Values)
                                        {
                                            CExtra _PackageCurrExtra = _Items[stPackageLineTmp.iItemId].Extras.GetExtraBy_iExtraId(stPackageLineTmp.iExtraId);
                                            if (_PackageCurrExtra == null)
                                            {
                                                _PackageCurrExtra = new CExtra(_DBInterface);
                                            }
                                            for (int iPackageProfitCenterNum = 0; iPackageProfitCenterNum < (_PackageCurrExtra == null || bIgnoreProfitCenters || _PackageCurrExtra.lstProfitCenters == null || _PackageCurrExtra.lstProfitCenters.Count == 0 ? 1 : _PackageCurrExtra.lstProfitCenters.Count); iPackageProfitCenterNum++)
                                            {
                                                Int16 iPackageDeptId = 0;

                                                if (bIgnoreProfitCenters || _PackageCurrExtra.lstProfitCenters == null || _PackageCurrExtra.lstProfitCenters.Count == 0)
                                                {
                                                    cProfitCenterPercent = 100;
                                                    iPackageDeptId = (_PackageCurrExtra.iSubDeptId == 0 ? _PackageCurrExtra.iDeptId : _PackageCurrExtra.iSubDeptId);
                                                }
                                                else
                                                {
                                                    cProfitCenterPercent = _PackageCurrExtra.lstProfitCenters[iPackageProfitCenterNum].cPercent;
                                                    iPackageDeptId = _PackageCurrExtra.lstProfitCenters[iPackageProfitCenterNum].iDeptId;
                                                }


                                                if (stLineTmp.bCoupon)
                                                {
                                                    if (lstCouponTypes == null)
                                                    {
                                                        lstCouponTypes = _DBInterface.dicCouponTypes(stItemTmp.iItemId, 0);
                                                    }
                                                }

                                                stLine = Process_Extra(eCStat3_LineSource_t.ResExtra, stItemTmp,
                                                                      stItemTmp.iItemId, _dtStart, _dtEnd, stPackageLineTmp, bByPackages, bRptPropOwner,
                                                              iPackageDeptId, cProfitCenterPercent
                                                            , _PackageCurrExtra
                                                            , eReportType);

                                                lstStatLines.Add(stLine);
                                                stLine = null;
                                            }
                                        }

                                    }
                                    else
                                    {
                                        lstStatLines.Add(stLine);
                                        stLine = null;
                                    }

                                }

                            }
                        }
                    }
                    catch (Exception e3)
                    {
                        // A failure here ends only the reservation extras. Every line appended
                        // earlier stays in lstStatLines.
                        bRet = false;
                    }

                
            }
            catch (Exception e4)
            {

                // Reached mainly when a dataset query or Fill_AsIs throws. Since all loading comes
                // before the loops, no lines are added by this call in that case.
                bRet = false;
            }

            // True only if no step threw. False undoes nothing, so lines already appended to
            // lstStatLines remain.
            return bRet;
        }

       



    }
}
