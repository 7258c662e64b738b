/*
 * Turns the rows of a DataTable into CStat2_AddsLine_AsIs objects and links package component
 * lines to their package header. Fill_AsIs reads one source per call. For Room and ResExtra
 * sources it sorts header rows first, so a header is already in the dictionary when its components
 * arrive. Each component is then stored under its header's PackageLines instead of at top level,
 * and the header's cAdds and the component's bCoupon are computed through these links. A
 * conversion failure or duplicate key inside the loop makes the whole call return null rather than
 * a partial list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GalvaRix
{
    using Tuple1 = Tuple<short, int>;		//itemId, resLineId/addLineId

    public class CStat3
    {
        /// <summary>
        /// Returns top-level lines only: headers, ordinary lines and components whose header was
        /// not found. Linked components are reachable only through their header's PackageLines.
        /// Parent lookup is confined to the rows of dsLines, so a header and its components must
        /// arrive in the same call.
        /// </summary>
        public List<CStat2_AddsLine_AsIs> Fill_AsIs(DataSet dsLines, EldeTro.eCStat3_LineSource_t eLineSource)
        {
            var dicPackageMasters = new Dictionary<Tuple1, CStat2_AddsLine_AsIs>();
            bool result = true;
            var dv = dsLines.Tables[0].DefaultView;
            // Sorting the boolean descending puts header (true) rows before the others. Without
            // it, a component read before its header would be stored as a top-level line.
            if (eLineSource == EldeTro.eCStat3_LineSource_t.Room || eLineSource == EldeTro.eCStat3_LineSource_t.ResExtra) { dv.Sort = "A_bIsPackageHeader desc"; }
            try
            {
                // Convert.ToInt16, ToInt32, ToDecimal, ToBoolean and ToDateTime throw on DBNull,
                // and a missing column throws too. The single catch below turns either into a null
                // result for the whole table.
                foreach (DataRowView dr in dv)
                {
                    CStat2_AddsLine_AsIs line = new CStat2_AddsLine_AsIs();

                    line.iLineSource = (int)eLineSource;
                    line.iItemId = Convert.ToInt16(dr[nameof(line.iItemId)]);
                    line.iStatus = Convert.ToInt16(dr[nameof(line.iStatus)]);

                    // adds data -----------------------------
                    if (eLineSource == EldeTro.eCStat3_LineSource_t.Room || eLineSource == EldeTro.eCStat3_LineSource_t.ResExtra)
                    {
                        line.iAddsLineId = Convert.ToInt32(dr[nameof(line.iAddsLineId)]);
                        // A missing sAddsRemark column leaves sAddRemark null instead of failing
                        // the call.
                        try { line.sAddRemark = dr["sAddsRemark"].ToString(); } catch { }
                        line.iPackageId = Convert.ToInt16(dr["A_iPackageId"]);
                        line.bIsPackageHeader = Convert.ToBoolean(dr["A_bIsPackageHeader"]);
                        line.iPackageParentLineId = Convert.ToInt32(dr[nameof(line.iPackageParentLineId)]);

                        line.iExtraId = Convert.ToInt16(dr[nameof(line.iExtraId)]);
                        line.iOCurrency = Convert.ToInt16(dr[nameof(line.iOCurrency)]);
                        line.iACurrency = Convert.ToInt16(dr[nameof(line.iACurrency)]);
                        // The setter fills the backing field, and cAdds_OriginalValue keeps the
                        // same figure. That figure stays available after a header's cAdds getter
                        // starts returning the sum of its components.
                        line.cAdds = line.cAdds_OriginalValue = Convert.ToDecimal(dr[nameof(line.cAdds)]);
                        line.iQty = Convert.ToInt16(dr[nameof(line.iQty)]);
                        line.iCouponId = Convert.ToInt16(dr[nameof(line.iCouponId)]);
                        line.iCouponItemId = Convert.ToInt16(dr[nameof(line.iCouponItemId)]);
                    }
                    else
                    {
                        // Sources other than Room and ResExtra carry one iCurrency column used for
                        // both currency fields, and have no adds amount or coupon data.
                        line.iOCurrency = line.iACurrency = Convert.ToInt16(dr["iCurrency"]);
                        line.cAdds = decimal.Zero;
                        line.iCouponId = 0;
                        line.iCouponItemId = 0;
                    }

                    line.iOrderId = Convert.ToInt32(dr[nameof(line.iOrderId)]);

                    line.iLineType = Convert.ToInt16(dr[nameof(line.iLineType)]);
                    line.iResMode = Convert.ToInt16(dr[nameof(line.iResMode)]);

                    // res. lines data ----------------------
                    line.iResLineId = Convert.ToInt16(dr[nameof(line.iResLineId)]);
                    line.iReservationLineId = Convert.ToInt32(dr[nameof(line.iReservationLineId)]);
                    line.iSubItemId = Convert.ToInt32(dr[nameof(line.iSubItemId)]);
                    line.iRoomId = Convert.ToInt16(dr[nameof(line.iRoomId)]);
                    line.iRoomStatus = Convert.ToInt16(dr[nameof(line.iRoomStatus)]);
                    line.bPriceWithNoVat = Convert.ToBoolean(dr[nameof(line.bPriceWithNoVat)]);
                    line.dcODiscount = Convert.ToDecimal(dr[nameof(line.dcODiscount)]);
                    line.dcOPrice = Convert.ToDecimal(dr[nameof(line.dcOPrice)]);
                    // dcRPrice, and further down the infants, room client and fixed amounts, are
                    // read only for Room rows; other sources get zero.
                    if (eLineSource == EldeTro.eCStat3_LineSource_t.Room)
                    {
                        line.dcRPrice = Convert.ToDecimal(dr[nameof(line.dcRPrice)]);
                    }
                    else
                    {
                        line.dcRPrice = decimal.Zero;
                    }
                    line.dcOVat = Convert.ToDecimal(dr[nameof(line.dcOVat)]);
                    line.cExchangeRate = Convert.ToDecimal(dr[nameof(line.cExchangeRate)]);
                    line.cMidaliaCommission = Convert.ToDecimal(dr[nameof(line.cMidaliaCommission)]);
                    line.cExchangeRate_StatAuto = Convert.ToDecimal(dr[nameof(line.cExchangeRate_StatAuto)]);
                    line.dcRDiscount = Convert.ToDecimal(dr[nameof(line.dcRDiscount)]);
                    line.iQty_Adult = Convert.ToInt16(dr["iAdults"]);
                    line.iQty_Child = Convert.ToInt16(dr["iChilds"]);
                    if (eLineSource == EldeTro.eCStat3_LineSource_t.Room)
                    {
                        line.iInfants = Convert.ToInt16(dr["iInfants"]);
                        line.R_iClientId = Convert.ToInt32(dr[nameof(line.R_iClientId)]);
                        line.cPropertyOwnerFixed = Convert.ToDecimal(dr["cPropertyOwnerFixed"]);
                        line.cAgentFixed = Convert.ToDecimal(dr[nameof(line.cAgentFixed)]);
                    }
                    else
                    {
                        line.iInfants = 0;
                        line.R_iClientId = 0;
                        line.cAgentFixed = line.cPropertyOwnerFixed = decimal.Zero;
                    }

                    // order data ---------------------------
                    line.iClientId = Convert.ToInt32(dr[nameof(line.iClientId)]);
                    line.iAgentId = Convert.ToInt16(dr[nameof(line.iAgentId)]);
                    line.iAdvertiserId = Convert.ToInt16(dr[nameof(line.iAdvertiserId)]);
                    line.iSelfCustFld_0 = Convert.ToInt16(dr[nameof(line.iSelfCustFld_0)]);
                    line.iSelfCustFld_1 = Convert.ToInt16(dr[nameof(line.iSelfCustFld_1)]);
                    line.iSelfCustFld_2 = Convert.ToInt16(dr[nameof(line.iSelfCustFld_2)]);
                    line.iPayClientId = Convert.ToInt32(dr[nameof(line.iPayClientId)]);
                    line.iCompanyId = Convert.ToInt32(dr[nameof(line.iCompanyId)]);
                    line.iSalesSegment = Convert.ToInt16(dr[nameof(line.iSalesSegment)]);
                    line.iClerkId = Convert.ToInt16(dr[nameof(line.iClerkId)]);
                    line.iPriceLevel = Convert.ToInt16(dr[nameof(line.iPriceLevel)]);
                    line.iCallCenter = Convert.ToInt16(dr[nameof(line.iCallCenter)]);
                    line.bCoupon = Convert.ToBoolean(dr[nameof(line.bCoupon)]);

                    // A positive iRSaleId wins, otherwise iOSaleId is used. For example, 0 and 12
                    // give 12, while 5 and 12 give 5.
                    line.iSaleId = Convert.ToInt32(dr["iRSaleId"]) > 0 ? Convert.ToInt32(dr["iRSaleId"]) : Convert.ToInt32(dr["iOSaleId"]);
                    // Missing or unconvertible board base columns leave these fields at 0.
                    try { line.iO_BoardBase = Convert.ToInt16(dr[nameof(line.iO_BoardBase)]); } catch { }
                    try { line.iR_BoardBase = Convert.ToInt16(dr[nameof(line.iR_BoardBase)]); } catch { }
                    line.iOTH_HU = Convert.ToInt16(dr[nameof(line.iOTH_HU)]);


                    line.bPaid = Convert.ToBoolean(dr[nameof(line.bPaid)]);
                    DateTime d, d1;
                    // Only ResExtra and Room set the stay dates, each from differently named
                    // columns. Other sources leave R_dtStart and R_dtEnd at default(DateTime).
                    if (eLineSource == EldeTro.eCStat3_LineSource_t.ResExtra)
                    {
                        line.R_dtStart = d = Convert.ToDateTime(dr[nameof(line.R_dtStart)]);
                        line.R_dtEnd = d1 = Convert.ToDateTime(dr[nameof(line.R_dtEnd)]);



                    }
                    else if (eLineSource == EldeTro.eCStat3_LineSource_t.Room)
                    {
                        line.R_dtStart = d = Convert.ToDateTime(dr["dtStart"]);
                        line.R_dtEnd = d1 = Convert.ToDateTime(dr["dtEnd"]);
                    }
                    line.dtCreated = Convert.ToDateTime(dr[nameof(line.dtCreated)]);
                    line.dtUpdate = Convert.ToDateTime(dr[nameof(line.dtUpdate)]);

                    // dtValue is read for every source except Room, which leaves it at
                    // default(DateTime).
                    if (eLineSource != EldeTro.eCStat3_LineSource_t.Room)
                    {
                        line.dtValue = Convert.ToDateTime(dr[nameof(line.dtValue)]);
                    }
                    // Room lines are keyed by iReservationLineId and are never treated as
                    // components, whatever their package columns hold.
                    if (eLineSource == EldeTro.eCStat3_LineSource_t.Room)
                    {
                        dicPackageMasters.Add(new Tuple1(line.iItemId, line.iReservationLineId), line);
                    }
                    else if (eLineSource != EldeTro.eCStat3_LineSource_t.Room
                        && !line.bIsPackageHeader && line.iPackageParentLineId > 0)
                    {
                        if (dicPackageMasters.ContainsKey(new Tuple1(line.iItemId, line.iPackageParentLineId)))
                        {
                            var parentPackageLine = dicPackageMasters[new Tuple1(line.iItemId, line.iPackageParentLineId)];
                            // PackageLines is created lazily, so it stays null on any line that
                            // has no linked component.
                            if (parentPackageLine.PackageLines == null)
                                parentPackageLine.PackageLines = new Dictionary<Tuple1, CStat2_AddsLine_AsIs>();

                            line.ParentPackage = parentPackageLine;
                            // A second component with the same item and iAddsLineId under one
                            // header makes Add throw, and the call returns null. The reassignment
                            // below stores the same reference again.
                            parentPackageLine.PackageLines.Add(new Tuple1(line.iItemId, line.iAddsLineId), line);
                            dicPackageMasters[new Tuple1(line.iItemId, line.iPackageParentLineId)] = parentPackageLine;
                        }
                        else
                        {
                            // A component whose header is not in this table becomes a top-level
                            // line keyed by its own iAddsLineId.
                            dicPackageMasters.Add(new Tuple1(line.iItemId, line.iAddsLineId), line);
                        }
                    }
                    else
                    {
                        // Headers also land here under their iAddsLineId, so a component's
                        // iPackageParentLineId must equal its header's iAddsLineId for the link to
                        // be made.
                        dicPackageMasters.Add(new Tuple1(line.iItemId, line.iAddsLineId), line);
                    }
                }
            }
            catch (Exception)
            {
                result = false;
            }
            // On failure the lines built so far are dropped and null is returned, so callers must
            // check for null.
            return (result) ? dicPackageMasters.Values.ToList() : null;
        }
    }


    /// <summary>
    /// New revenue calculation. From version 2562 and up
    /// </summary>
    public class CStat2_AddsLine_AsIs
    {
        /// <summary>
        /// Components of this header, keyed by item id and iAddsLineId. Only Fill_AsIs fills it,
        /// and it stays null until a first component is linked.
        /// </summary>
        public Dictionary<Tuple1, CStat2_AddsLine_AsIs> PackageLines;
        /// <summary>
        /// Set only on linked components; a non-null value makes bIsPackageLine true and redirects
        /// bCoupon to the header.
        /// </summary>
        public CStat2_AddsLine_AsIs ParentPackage = null;

        // Identification
        public int iLineSource; // 1-Reservation, 2-originals reservation line(no changes), 2-modified reservation line(my changes), 3-Adds, 4-simple
        public short iStatus;
        public short iItemId;
        public int iAddsLineId;
        public string sAddRemark;
        public short iPackageId; //C 23/7/19
        public bool bIsPackageHeader; //C 23/7/19
        public int iPackageParentLineId; //C 23/7/19
        public int iOrderId;
        public short iLineType;
        public short iExtraId;
        public short iResMode;
        public int iResLineId; // line num in a reservation
        public int iReservationLineId;
        public int iSubItemId;
        public short iRoomId;
        public short iRoomStatus;
        // Orders Data
        public short iOCurrency;
        public short iACurrency;
        public bool bPriceWithNoVat;
        public decimal dcODiscount;
        public decimal dcOPrice; // w/o discount.
        public decimal dcRPrice; // only for reservation lines
        public decimal dcOVat;
        public decimal cExchangeRate;
        public decimal cExchangeRate_StatAuto;
        decimal _cAdds;
        /// <summary>
        /// For a header with at least one component, the getter returns the sum of the components'
        /// cAdds and ignores its own stored value; otherwise it returns the stored value. Example:
        /// a header stored at 300 with components of 120 and 80 reads as 200. The setter always
        /// writes the stored value, so assigning to a header that has components does not change
        /// what it reads.
        /// </summary>
        public decimal cAdds
        {
            get
            {
                decimal cResult = 0;
                if (this.bIsPackageHeader && this.PackageLines != null && this.PackageLines.Count > 0)
                {
                    foreach (var pckLine in this.PackageLines.Values)
                        cResult += pckLine.cAdds;
                }
                else
                    cResult = this._cAdds;

                return cResult;
            }
            set { this._cAdds = value; }
        }
        /// <summary>
        /// Set alongside cAdds by Fill_AsIs and never recomputed, so it keeps a header's own
        /// amount.
        /// </summary>
        public decimal cAdds_OriginalValue;
        public decimal dcRDiscount; // only for reservation lines
        public decimal cMidaliaCommission; // only for reservation lines
        /// <summary>
        /// A linked component reports its header's bCoupon. The value it was given in Fill_AsIs is
        /// kept in _bCoupon but is not read while ParentPackage is set.
        /// </summary>
        public bool bCoupon
        {
            get { return bIsPackageLine ? this.ParentPackage.bCoupon : this._bCoupon; }
            set { this._bCoupon = value; }
        }
        // Reservation Line Data
        public short iQty;
        public short iQty_Adult;
        public short iQty_Child;
        public short iInfants; // only for reservation lines
        public int R_iClientId; // only for reservation lines
        public decimal cPropertyOwnerFixed; // only for reservation lines
        public decimal cAgentFixed; // only for reservation lines
        // order data
        public int iClientId;
        public short iAgentId;
        public short iAdvertiserId;
        /// <summary>
        /// These are ints, but Fill_AsIs reads them with ToInt16, so the values it loads fit in
        /// Int16.
        /// </summary>
        public int iSelfCustFld_0;
        public int iSelfCustFld_1;
        public int iSelfCustFld_2;
        public int iPayClientId;
        public int iCompanyId;
        public short iSalesSegment;
        public short iClerkId;
        public short iPriceLevel;
        public short iCallCenter;
        public int iSaleId;
        bool _bCoupon;
        /// <summary>
        /// Derived from iOTH_HU equal to 2, as bOTH below is from 1; a value of 0 makes both false.
        /// </summary>
        public bool bHouseUse { get { return (this.iOTH_HU == 2); } }
        public bool bOTH { get { return (this.iOTH_HU == 1); } }
        public short iO_BoardBase;
        public short iR_BoardBase;
        /// <summary> 0-Nothing, 1-OTH(outside of hotel), 2-HU(house use)</summary>
        public short iOTH_HU;
        public short iCouponId;
        public short iCouponItemId;
        public bool bPaid;
        /// <summary>
        /// The stay dates remain default(DateTime) unless the line came from a Room or ResExtra
        /// source.
        /// </summary>
        public DateTime R_dtStart;
        public DateTime R_dtEnd;
        public DateTime dtCreated;
        public DateTime dtUpdate;
        /// <summary>
        /// Left at default(DateTime) for Room lines.
        /// </summary>
        public DateTime dtValue;

        public bool bIsPackageLine
        {
            get { return (this.ParentPackage != null); }
        }
    }
}
