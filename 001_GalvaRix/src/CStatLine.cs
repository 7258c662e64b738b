/*
 * Holds one statistics line: identifiers for the item, order, reservation or adds line and client,
 * grouping fields, split revenue amounts, quantities and dates. cLina and cExtras are computed
 * from their coupon and non-coupon parts. dtStart_AsIs and dtEnd_AsIs fall back to dtStart and
 * dtEnd until explicitly set, and Copy transfers field values from another line.
 */
using System;

namespace GalvaRix
{
    // #IMPORTANT# remember to alert in some way the developer if a line is addedd or removed
    public class CStatLine
    {
        /// <summary>
        /// Read-only sum; to change it, set cLina_CouponsOnly or cLina_NoCoupons. Example: 150
        /// without coupons plus 50 with coupons gives 200.
        /// </summary>
        public decimal cLina { get { return cLina_CouponsOnly + cLina_NoCoupons; } }
        /// <summary>
        /// The same split and sum apply to extras.
        /// </summary>
        public decimal cExtras { get { return cExtras_CouponsOnly + cExtras_NoCoupons; } }

        public short iItemId;
        public short iLineSource; // 1-reservation, 3-adds.
        public short iBoardBase;
        public short iAdvertiserId;
        public int iSaleId;
        public int iPayClientId;
        public int iSubItemId;
        public int iOrderId;
        public short iResMode;
        public short iRoomId;
        public short iExtraId;
        public decimal cLina_NoCoupons; // last added 09/09/19
        public decimal cLina_CouponsOnly; // with board
        public decimal cExtras_NoCoupons; // lastA 09/09/19
        public decimal cExtras_CouponsOnly; // w/o board
        public decimal cAgent; // last A 08/10/19
        public decimal cAgent_NoVat; // last A 08/10/19
        public decimal cLina_Turists;//C 08/10/19
        public decimal cExtras_Turists;//C 08/10/19
        public short iCurrency;
        public decimal cLina_NoCoupons_ForiegnCurrency = 0; // last A 19/10/19

        public int iReservationLineId;
        public int iAddsLineId;
        public int iClientId;
        public int iRoomClientId;
        public int iAgentId;
        public string sClientName;
        public short iSalesSegment;
        public short iPriceLevel;
        public short iCouponId; //last A 19/10/19
        public short iCouponItemId; //last A 19/10/19
        public short iDeptId;
        public string sDeptDesc;
        public double iQty;
        public double iQty_Childs;
        public double iQtyBeds;
        /// <summary>
        /// Derived from the two stored quantities: iQty 5 and iQty_Childs 2 give 3. An iQty_Childs
        /// larger than iQty gives a negative result.
        /// </summary>
        public double iQty_Adults => iQty - iQty_Childs;

        /// <summary>
        /// Year 2000 marks the value as unset, and the getter then returns dtStart, so it follows
        /// later changes to dtStart until something is assigned.
        /// </summary>
        private DateTime _dtStart_AsIs = new DateTime(2000, 1, 1);
        public DateTime dtStart_AsIs//C 08/04/19
        {
            // Any assigned value whose Year is 2000, not just the initial one, is treated as
            // unset.
            get { return (_dtStart_AsIs.Year == 2000 ? dtStart : _dtStart_AsIs); }
            set { _dtStart_AsIs = value; }
        }

        private DateTime _dtEnd_AsIs = new DateTime(2000, 1, 1);
        public DateTime dtEnd_AsIs
        {
            // The same fallback applies here, to dtEnd.
            get { return (_dtEnd_AsIs.Year == 2000 ? dtEnd : _dtEnd_AsIs); }
            set { _dtEnd_AsIs = value; }
        }

        /// <summary>
        /// The defaults of 1 for iStatus and both night counts apply to any line whose creator does
        /// not set them.
        /// </summary>
        public short iStatus = 1; // Last added 13/9/19 - this was not maintained properly all the days
        public bool bCoupon;
        public short iRoomStatus;
        public int iCompanyId;
        public short iTotalNights = 1; // Last added 13/9/19 - this was not maintained properly all the days
        public short iNightsInRange = 1; // Last added 13/9/19 - this was not maintained properly all the days

        // These are only used in detail report (item type 281)
        public DateTime dtStart;
        public DateTime dtEnd;
        public DateTime dtCreated;
        public DateTime dtUpdate;
        public decimal cExtras_PropertyOwner; // last added 04/10/19
        public decimal cPropertyOwnerFixed = 0; // last added 04/10/19
        public decimal cAgentFixed = 0; // last added 04/10/19
        public decimal cDiscount = 0; // last added 7/10/19
        public int iSelfCustFld_0;
        public int iSelfCustFld_1;
        public int iSelfCustFld_2;
        /// <summary>
        /// The type of this member is defined in EldeTro.
        /// </summary>
        public EldeTro.eDebitType_t eExtraDebitType; //last added 25/9/19
        public string sAddsRemark = ""; //last added 25/9/19
        public decimal cExchangeRate = 1; // last added 22/9/19
        public short iAdults; // last added 4/10/19
        public short iChilds; // last added 4/10/19
        public short iInfants; // last added 4/10/19
        public bool bPaid; // last added 4/10/19

        /// <summary>
        /// Overwrites this line's fields with A's values; A must not be null. dtCreated, dtUpdate,
        /// iAdults, iChilds, iInfants and bPaid are not copied and keep their current values. A
        /// field added to the class is copied only if it is also listed here.
        /// </summary>
        public void Copy(CStatLine A)
        {
            bCoupon = A.bCoupon;
            cAgent = A.cAgent;
            cAgentFixed = A.cAgentFixed;
            cAgent_NoVat = A.cAgent_NoVat;
            cDiscount = A.cDiscount;
            cExchangeRate = A.cExchangeRate;
            cExtras_CouponsOnly = A.cExtras_CouponsOnly;
            cExtras_NoCoupons = A.cExtras_NoCoupons;
            cExtras_PropertyOwner = A.cExtras_PropertyOwner;
            cExtras_Turists = A.cExtras_Turists;
            cLina_CouponsOnly = A.cLina_CouponsOnly;
            cLina_NoCoupons = A.cLina_NoCoupons;
            cLina_NoCoupons_ForiegnCurrency = A.cLina_NoCoupons_ForiegnCurrency;
            cLina_Turists = A.cLina_Turists;
            cPropertyOwnerFixed = A.cPropertyOwnerFixed;
            dtEnd = A.dtEnd;
            dtStart = A.dtStart;
            // These go through A's getters, so when A's own value is unset they yield A.dtStart or
            // A.dtEnd. That date is then stored here explicitly, so afterwards this line no longer
            // follows its own dtStart and dtEnd.
            dtStart_AsIs = A.dtStart_AsIs;
            dtEnd_AsIs = A.dtEnd_AsIs;
            eExtraDebitType = A.eExtraDebitType;
            iAddsLineId = A.iAddsLineId;
            sAddsRemark = A.sAddsRemark;
            iAdvertiserId = A.iAdvertiserId;
            iSaleId = A.iSaleId;
            iAgentId = A.iAgentId;
            iBoardBase = A.iBoardBase;
            iClientId = A.iClientId;
            iRoomClientId = A.iRoomClientId;
            iCompanyId = A.iCompanyId;
            iCouponId = A.iCouponId;
            iCouponItemId = A.iCouponItemId;
            iCurrency = A.iCurrency;
            iDeptId = A.iDeptId;
            iExtraId = A.iExtraId;
            iItemId = A.iItemId;
            iLineSource = A.iLineSource;
            iNightsInRange = A.iNightsInRange;
            iOrderId = A.iOrderId;
            iPayClientId = A.iPayClientId;
            iPriceLevel = A.iPriceLevel;
            iQty = A.iQty;
            iQty_Childs = A.iQty_Childs;
            iQtyBeds = A.iQtyBeds;
            iReservationLineId = A.iReservationLineId;
            iResMode = A.iResMode;
            iRoomId = A.iRoomId;
            iRoomStatus = A.iRoomStatus;
            iSalesSegment = A.iSalesSegment;
            iSelfCustFld_0 = A.iSelfCustFld_0;
            iSelfCustFld_1 = A.iSelfCustFld_1;
            iSelfCustFld_2 = A.iSelfCustFld_2;
            iStatus = A.iStatus;
            iSubItemId = A.iSubItemId;
            iTotalNights = A.iTotalNights;
            sClientName = A.sClientName;
            sDeptDesc = A.sDeptDesc;
        }
    }
}
