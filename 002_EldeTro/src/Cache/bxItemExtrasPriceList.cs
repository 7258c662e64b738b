/*
 * Abstract cache record for one extra's price-list entry. It only declares public fields and
 * leaves Fill(DataRow) to a subclass that copies the row's columns into them.
 */
using System;
using System.Data;

namespace EldeTro.Cache
{
    public abstract class bxItemExtrasPriceList
    {
        public short iItemId;
        public int iExtraId;
        public string sDesc;
        public short iDebitType;
        public Decimal cPrice;
        public Decimal cChildPrice;
        public short iExtraType;
        public bool bActive;
        public bool bIsJoinActivity;
        public Decimal cCost;
        public bool bCostOnly;
        /// <summary>
        /// Fields with an explicit initializer start at 0. All other fields take their type default
        /// (0, false or null) until Fill sets them.
        /// </summary>
        public Decimal cPropertyOwnerPercent = 0;
        public short iActivityDefaultDuiration = 0;
        public bool bBon;
        public bool bCPI;
        public bool bTuristNoVat;
        public short iSubDeptId;
        public string sBarcode;
        public short iSort = 0;
        public string sCookOptions;
        public bool bFixedMenu;
        public bool bNoCommissionToClerk;
        public bool bTiming;
        public int iFlag = 0;
        public short iDefaultQty = 0;
        public short iStock = 0;
        public short iPack_ExtraId = 0;
        public short iPack_Qty = 0;
        public Decimal cWeekendDiff = 0;
        public string sDesc_1;
        public string sPic;
        public short iSurveyId = 0;
        public short iMaxAge = 0;
        public abstract void Fill(DataRow dr);

    }
}
