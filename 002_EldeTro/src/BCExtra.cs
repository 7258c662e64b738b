/*
 * Holds the settings of one extra item and works out its price. Many values sit in a private
 * backing field paired with a public bSet_ marker that the property setter raises, so callers can
 * tell which values were assigned since the last Clear_bSet_Flags call. Several boolean options
 * are bits packed into iFlag. GetPrice and GetChildPrice both go through
 * GetExtraPriceBy_PriceLevel. That method starts from the base prices and applies positive
 * overrides from lstPriceCategorys. It then switches to the weekend value when bHasWeekendPrice
 * and the day-of-week mask agree, and finally applies the discount percent.
 */
using System;
using System.Collections.Generic;
using RalteRia.Data;
using System.Data.SqlClient;

namespace EldeTro
{
    public abstract class BCExtra
    {
        #region Public collections

        public List<CExtraProfitCenter> lstProfitCenters;
        
        /// <summary>
        /// Per-level overrides keyed by the iPriceLevel passed to the price methods. When it is
        /// null, only the base prices apply. bHasWeekendPrice treats a null table and a missing key
        /// alike, falling back to the base cWeekendDiff.
        /// </summary>
        public Dictionary<int, CExtraPriceCategory> lstPriceCategorys;

        /// <summary>
        /// Keyed by strings of the form "treatItemId~treatId", the same format IsTreatExists builds
        /// and CExtraTreat.sKey returns.
        /// </summary>
        public Dictionary<string, CExtraTreat> lstTreats;

        #endregion Public collections

        #region public fields

        public short iItemId;

        public short iExtraId;

        /// <summary>
        /// From here on a value usually pairs a private backing field with a public bSet_ marker.
        /// The property setter stores the value and sets the marker to true, and Clear_bSet_Flags
        /// sets the markers back to false.
        /// </summary>
        short _iDeptId;
        public bool bSet_iDeptId;

        /// <summary>
        /// Starts as true, so a new instance reads as active even though bSet_bActive stays false
        /// until the setter runs.
        /// </summary>
        bool _bActive = true;
        public bool bSet_bActive;

        string _sDesc = "";
        public bool bSet_sDesc;

        string _sDesc_1 = "";
        public bool bSet_sDesc_1;

        /// <summary>
        /// Public backing field; assigning it directly does not raise bSet_eDebitType, unlike
        /// assigning through the eDebitType property.
        /// </summary>
        public eDebitType_t _eDebitType;
        public bool bSet_eDebitType;

        /// <summary>
        /// Only written through the write-only cPrice setter and read back through cBasePrice.
        /// GetExtraPriceBy_PriceLevel uses it as the fallback adult price.
        /// </summary>
        decimal _cPrice;
        public bool bSet_cPrice;

        decimal _cChildPrice;
        public bool bSet_cChildPrice;

        /// <summary>
        /// Public backing field, so a direct write leaves bSet_cWeekendDiff unchanged. In pricing
        /// it replaces the whole price on weekend days rather than being added to it.
        /// </summary>
        public decimal _cWeekendDiff;

        public bool bSet_cWeekendDiff;

        #endregion public fields

        #region EExtraType_t
        RalteRia.Data.Types.eExtraType_t _eExtraType;
        public bool bSet_eExtraType;
        public RalteRia.Data.Types.eExtraType_t eExtraType
        {
            get
            {
                return _eExtraType;
            }

            set
            {
                _eExtraType = value;
                bSet_eExtraType = true;
            }
        }

        #endregion eExtraType_t

        bool _bIsActivity;
        public bool bSet_bIsActivity;
        public bool bIsActivity
        {
            get
            {
                return _bIsActivity;
            }

            set
            {
                _bIsActivity = value;
                bSet_bIsActivity = true;
            }
        }


        short _iPackageId;
        public bool bSet_iPackageId;
        public short iPackageId
        {
            get
            {
                return _iPackageId;
            }

            set
            {
                _iPackageId = value;
                bSet_iPackageId = true;
            }
        }

        /// <summary>
        /// Derived from iPackageId alone, so any id of 0 or below reads as not a package. It has no
        /// bSet_ marker of its own.
        /// </summary>
        public bool bIsPackage
        {
            get
            {
                return iPackageId > 0;
            }
        }

        decimal _cPrice_PackageLines;
        public bool bSet_cPrice_PackageLines;
        public decimal cPrice_PackageLines
        {
            get
            {
                return _cPrice_PackageLines;
            }

            set
            {
                _cPrice_PackageLines = value;
                bSet_cPrice_PackageLines = true;
            }
        }

        bool _bPackageWithRoom;
        public bool bSet_bPackageWithRoom;
        public bool bPackageWithRoom
        {
            get
            {
                return _bPackageWithRoom;
            }
            set
            {
                _bPackageWithRoom = value;
                bSet_bPackageWithRoom = true;
            }
        }

        bool _bPackageVirtual;
        public bool bSet_bPackageVirtual;
        public bool bPackageVirtual
        {
            get
            {
                return _bPackageVirtual;
            }
            set
            {
                _bPackageVirtual = value;
                bSet_bPackageVirtual = true;
            }
        }

        bool _bPackageDynamic;
        public bool bSet_bPackageDynamic;
        public bool bPackageDynamic
        {
            get
            {
                return _bPackageDynamic;
            }
            set
            {
                _bPackageDynamic = value;
                bSet_bPackageDynamic = true;
            }
        }

        bool _bPackageTicket;
        public bool bSet_bPackageTicket;
        public bool bPackageTicket
        {
            get
            {
                return _bPackageTicket;
            }
            set
            {
                _bPackageTicket = value;
                bSet_bPackageTicket = true;
            }
        }

        /// <summary>
        /// Looks only at the stored base child price, so a child price coming from a price category
        /// or from the per-person fallback in the pricing method does not count here.
        /// </summary>
        public bool HasChildPrice
        {
            get
            {                
                return (cBaseChildPrice > 0M);
            }
        }

        decimal _cCost;
        public bool bSet_cCost;
        public decimal cCost
        {
            get
            {
                return _cCost;
            }

            set
            {
                _cCost = value;
                bSet_cCost = true;
            }
        }

        bool _bCostOnly;
        public bool bSet_bCostOnly;

        public bool bCostOnly
        {
            get
            {
                return _bCostOnly;
            }

            set
            {
                _bCostOnly = value;
                bSet_bCostOnly = true;
            }
        }

        #region public fields

        string _sRemark = "";
        public bool bSet_sRemark;

        bool _bCPI;
        public bool bSet_bCPI;

        bool _bTuristNoVat;
        public bool bSet_bTuristNoVat;

        /// <summary>
        /// Starts at -1 rather than 0, so an unassigned sub-department reads differently from
        /// sub-department id 0.
        /// </summary>
        short _iSubDeptId = -1;
        public bool bSet_iSubDeptId;

        string _sSubDeptDesc = "";
        public bool bSet_sSubDeptDesc;

        string _sBarcode = "";
        public bool bSet_sBarcode;

        short _iSort;
        public bool bSet_iSort;

        /// <summary>
        /// Created eagerly so the sBonCookOptions setter always has an instance to parse into.
        /// Replacing it through this public field skips bSet_sBonCookOptions.
        /// </summary>
        public CCookOptions _BonCookOptions = new CCookOptions();
        public bool bSet_sBonCookOptions;



        short _iBonType;
        public bool bSet_iBonType;

        bool _bFixedMenu;
        public bool bSet_bFixedMenu;

        bool _bNoCommissionToClerk;
        public bool bSet_bNoCommissionToClerk;

        bool _bByCouponOnly;
        public bool bSet_bByCouponOnly;

        bool _bTiming;
        public bool bSet_bTiming;

        bool _bProfitCenters;
        public bool bSet_bProfitCenters;

        bool _bPriceCategory;
        public bool bSet_bPriceCategory;

        short _iPack_ExtraId;
        public bool bSet_iPack_ExtraId;
        short _iPack_Qty;
        public bool bSet_iPack_Qty;

        short _iSurveyId;
        public bool bSet_iSurveyId;

        short _iMaxAge;
        public bool bSet_iMaxAge;

        #endregion 

        #region new icost
        decimal _cPropertyOwnerPercent;
        public bool bSet_cPropertyOwnerPercent;
        public decimal cPropertyOwnerPercent
        {
            get
            {
                return _cPropertyOwnerPercent;
            }

            set
            {
                _cPropertyOwnerPercent = value;
                bSet_cPropertyOwnerPercent = true;
            }
        }
        #endregion new iCost

        #region icost

        short _iActivityDefaultDuiration;
        public bool bSet_iActivityDefaultDuiration;
        public short iActivityDefaultDuiration
        {
            get
            {
                return _iActivityDefaultDuiration;
            }

            set
            {
                _iActivityDefaultDuiration = value;
                bSet_iActivityDefaultDuiration = true;
            }
        }

        public string sRemark
        {
            get
            {
                return _sRemark;
            }
            set
            {
                _sRemark = value;
                bSet_sRemark = true;
            }
        }

        public bool bCPI
        {
            get
            {
                return _bCPI;
            }

            set
            {
                _bCPI = value;
                bSet_bCPI = true;
            }
        }

        public bool bTuristNoVat
        {
            get
            {
                return _bTuristNoVat;
            }

            set
            {
                _bTuristNoVat = value;
                bSet_bTuristNoVat = true;
            }
        }

        public short iSubDeptId
	    {
		    get
		    {
			    return _iSubDeptId;
		    }
		    set
		    {
			    _iSubDeptId = value;
                bSet_iSubDeptId = true;
		    }
	    }

        public string sSubDeptDesc
	    {
		    get
		    {
			    return _sSubDeptDesc;
		    }
		    set
		    {
			    _sSubDeptDesc = value;
                bSet_sSubDeptDesc = true;
		    }
	    }

        public string sBarcode
	    {
		    get
		    {
			    return _sBarcode;
		    }
		    set
		    {
			    _sBarcode = value;
                bSet_sBarcode = true;
		    }
	    }

        public short iSort
	    {
		    get
		    {
			    return _iSort;
		    }
		    set
		    {
			    _iSort = value;
                bSet_iSort = true;
		    }
	    }
   

        public CCookOptions BonCookOptions
        {
            get
            {
                return _BonCookOptions;
            }

            set
            {
                _BonCookOptions = value;
                bSet_sBonCookOptions = true;
            }
        }

        /// <summary>
        /// Text form of BonCookOptions. The getter serialises with CCookOptions.ToString. The
        /// setter parses into the existing instance with FromString, which appends to the options
        /// already held rather than replacing them.
        /// </summary>
        public string sBonCookOptions
        {
            get
            {
                return _BonCookOptions.ToString();
            }

            set
            {
                _BonCookOptions.FromString(value);
                bSet_sBonCookOptions = true;
            }
        }

        public short iBonType
        {
            get
            {
                return _iBonType;
            }

            set
            {
                _iBonType = value;
                bSet_iBonType = true;
            }
        }

        public bool bFixedMenu
        {
            get
            {
                return _bFixedMenu;
            }

            set
            {
                _bFixedMenu = value;
                bSet_bFixedMenu = true;
            }
        }

        public bool bNoCommissionToClerk
        {
            get
            {
                return _bNoCommissionToClerk;
            }

            set
            {
                _bNoCommissionToClerk = value;
                bSet_bNoCommissionToClerk = true;
            }
        }

        public bool bByCouponOnly
        {
            get
            {
                return _bByCouponOnly;
            }

            set
            {
                _bByCouponOnly = value;
                bSet_bByCouponOnly = true;
            }
        }

        public bool bTiming
        {
            get
            {
                return _bTiming;
            }

            set
            {
                _bTiming = value;
                bSet_bTiming = true;
            }
        }

        public bool bProfitCenters
        {
            get
            {
                return _bProfitCenters;
            }

            set
            {
                _bProfitCenters = value;
                bSet_bProfitCenters = true;
            }
        }

        public bool bPriceCategory
        {
            get
            {
                return _bPriceCategory;
            }

            set
            {
                _bPriceCategory = value;
                bSet_bPriceCategory = true;
            }
        }

        public short iPack_ExtraId
        {
            get
            {
                return _iPack_ExtraId;
            }

            set
            {
                _iPack_ExtraId = value;
                bSet_iPack_ExtraId = true;
            }     
        }

        public short iPack_Qty
        {
            get
            {
                return _iPack_Qty;
            }

            set
            {
                _iPack_Qty = value;
                bSet_iPack_Qty = true;
            }
        }

        public short iSurveyId
        {
            get
            {
                return _iSurveyId;
            }

            set
            {
                _iSurveyId = value;
                bSet_iSurveyId = true;
            }
        }

        public short iMaxAge
        {
            get
            {
                return _iMaxAge;
            }

            set
            {
                _iMaxAge = value;
                bSet_iMaxAge = true;
            }
        }

        #endregion icost

        #region flag

        int _iFlag;
        public bool bSet_iFlag;

        short _iStock = 0;

        short _iDefaultQty;
        public bool bSet_iDefaultQty;

        /// <summary>
        /// Bit set behind the boolean properties below, each testing one power of two: bFavorite 2,
        /// bInventory 4, bHidePackageLines 8, bOverLoadOnRoom 16, bVatFree 32, bDateTiming 64,
        /// bDynamicInventory 128, bCouponSale 256, bDynamicActvDuration 8192, bMust_Identify_Client
        /// 16384.
        /// </summary>
        public int iFlag
        {
            get
            {
                return _iFlag;
            }

            set
            {
                _iFlag = value;
                bSet_iFlag = true; ;
            }
        }

        /// <summary>
        /// Unlike most values here, iStock has no bSet_ marker and is not touched by
        /// Clear_bSet_Flags; its setter only stores the value.
        /// </summary>
        public short iStock
        {
            get
            {
                return _iStock;
            }
            set { _iStock = value; }
        }

        /// <summary>
        /// Bit value 2 of iFlag. The getter masks with it. The setter adds the bit only while it is
        /// clear, because adding 2 when bit 2 is already present would carry into bit 4 and change
        /// bInventory instead.
        /// </summary>
        public bool bFavorite
        {
            get
            {
                return ((iFlag & Convert.ToInt32(Math.Pow(2, 1))) > 0);
            }

            set
            {
                if ((iFlag & Convert.ToInt32(Math.Pow(2, 1))) == 0)
                {
                    iFlag += Convert.ToInt32(Math.Pow(2, 1));
                    bSet_iFlag = true;
                }
            }
        }

        /// <summary>
        /// Bit value 4 of iFlag, tested and added with the same carry-avoiding check as bFavorite.
        /// </summary>
        public bool bInventory
        {
            get
            {
                return ((iFlag & Convert.ToInt32(Math.Pow(2, 2))) > 0);
            }

            set
            {
                if ((iFlag & Convert.ToInt32(Math.Pow(2, 2))) == 0)
                {
                    iFlag += Convert.ToInt32(Math.Pow(2, 2));
                    bSet_iFlag = true;
                }
            }
        }

        public bool bOverLoadOnRoom
        {
            get
            {
                return ((iFlag & Convert.ToInt32(Math.Pow(2, 4))) > 0);
            }

            set
            {
                if ((iFlag & Convert.ToInt32(Math.Pow(2, 4))) == 0)
                {
                    iFlag += Convert.ToInt32(Math.Pow(2, 4));
                    bSet_iFlag = true;
                }
            }
        }

        /// <summary>
        /// Bit value 8 of iFlag; the order of these properties does not follow bit order, so check
        /// the exponent before reusing a bit.
        /// </summary>
        public bool bHidePackageLines
        {
            get
            {
                return ((iFlag & Convert.ToInt32(Math.Pow(2, 3))) > 0);
            }

            set
            {
                if ((iFlag & Convert.ToInt32(Math.Pow(2, 3))) == 0)
                {
                    iFlag += Convert.ToInt32(Math.Pow(2, 3));
                    bSet_iFlag = true;
                }
            }
        }

        public bool bVatFree
        {
            get
            {
                return ((iFlag & Convert.ToInt32(Math.Pow(2, 5))) > 0);
            }

            set
            {
                if ((iFlag & Convert.ToInt32(Math.Pow(2, 5))) == 0)
                {
                    iFlag += Convert.ToInt32(Math.Pow(2, 5));
                    bSet_iFlag = true;
                }
            }
        }

        public bool bDynamicInventory
        {
            get
            {
                return ((iFlag & Convert.ToInt32(Math.Pow(2, 7))) > 0);
            }

            set
            {
                if ((iFlag & Convert.ToInt32(Math.Pow(2, 7))) == 0)
                {
                    iFlag += Convert.ToInt32(Math.Pow(2, 7));
                    bSet_iFlag = true;
                }
            }
        }

        /// <summary>
        /// Bit value 8192 (2^13) of iFlag; a new option must pick a power of two no other property
        /// here uses.
        /// </summary>
        public bool bDynamicActvDuration
        {
            get
            {
                return ((iFlag & Convert.ToInt32(Math.Pow(2, 13))) > 0);
            }

            set
            {
                if ((iFlag & Convert.ToInt32(Math.Pow(2, 13))) == 0)
                {
                    iFlag += Convert.ToInt32(Math.Pow(2, 13));
                    bSet_iFlag = true;
                }
            }
        }

        public bool bMust_Identify_Client
        {
            get
            {
                return ((iFlag & Convert.ToInt32(Math.Pow(2, 14))) > 0);
            }

            set
            {
                if ((iFlag & Convert.ToInt32(Math.Pow(2, 14))) == 0)
                {
                    iFlag += Convert.ToInt32(Math.Pow(2, 14));
                    bSet_iFlag = true;
                }
            }
        }

        public bool bDateTiming
        {
            get
            {
                return ((iFlag & Convert.ToInt32(Math.Pow(2, 6))) > 0);
            }

            set
            {
                if ((iFlag & Convert.ToInt32(Math.Pow(2, 6))) == 0)
                {
                    iFlag += Convert.ToInt32(Math.Pow(2, 6));
                    bSet_iFlag = true;
                }
            }
        }

        public bool bCouponSale
        {
            get
            {
                return ((iFlag & Convert.ToInt32(Math.Pow(2, 8))) > 0);
            }

            set
            {
                if ((iFlag & Convert.ToInt32(Math.Pow(2, 8))) == 0)
                {
                    iFlag += Convert.ToInt32(Math.Pow(2, 8));
                    bSet_iFlag = true;
                }
            }
        }

        public short iDefaultQty
        {
            get
            {
                return _iDefaultQty;
            }

            set
            {
                _iDefaultQty = value;
                bSet_iDefaultQty = true;
            }
        }

        public short iDeptId
        {
            get
            {
                return _iDeptId;
            }

            set
            {
                _iDeptId = value;
                bSet_iDeptId = true;
            }
        }

        public bool bActive
        {
            get
            {
                return _bActive;
            }

            set
            {
                _bActive = value;
                bSet_bActive = true;
            }
        }

        public string sDesc
        {
            get
            {
                return _sDesc;
            }

            set
            {
                _sDesc = value;
                bSet_sDesc = true;
            }
        }

        public string sDesc_1
        {
            get
            {
                return _sDesc_1;
            }

            set
            {
                _sDesc_1 = value;
                bSet_sDesc_1 = true;
            }
        }


        public eDebitType_t eDebitType
        {
            get
            {
                return _eDebitType;
            }

            set
            {
                _eDebitType = value;
                bSet_eDebitType = true;
            }
        }


        /// <summary>
        /// Write-only. The stored value is read through cBasePrice, or priced through GetPrice with
        /// price-level overrides, weekend switching and discount applied.
        /// </summary>
        public decimal cPrice
        {
            set
            {
                _cPrice = value;
                bSet_cPrice = true;
            }
        }


        public decimal cBasePrice
        {
            get
            {
                return _cPrice;
            }
        }


        /// <summary>
        /// Write-only, like cPrice. It is read back through cBaseChildPrice or priced through
        /// GetChildPrice.
        /// </summary>
        public decimal cChildPrice
        {
            set
            {
                _cChildPrice = value;
                bSet_cChildPrice = true;
            }
        }

        public decimal cBaseChildPrice
        {
            get
            {
                return _cChildPrice;
            }
        }

        public decimal cWeekendDiff
        {
            get
            {
                return _cWeekendDiff;
            }

            set
            {
                _cWeekendDiff = value;
                bSet_cWeekendDiff = true;
            }
        }

        #endregion Public properties

        /// <summary>
        /// Sets the bSet_ markers named here to false without changing any stored value. Properties
        /// assigned after this call can then be told apart by their markers.
        /// </summary>
        public void Clear_bSet_Flags()
        {
            bSet_bActive =
            bSet_bByCouponOnly =
            bSet_bCostOnly =
            bSet_bCPI =
            bSet_bFixedMenu =
            bSet_bIsActivity =
            bSet_bNoCommissionToClerk =
            bSet_bPackageVirtual =
            bSet_bPackageWithRoom =
            bSet_bPackageDynamic =
            bSet_bProfitCenters =
            bSet_bTiming =
            bSet_bTuristNoVat =
            bSet_cChildPrice =
            bSet_cCost =
            bSet_cPrice =
            bSet_cPrice_PackageLines =
            bSet_cPropertyOwnerPercent =
            bSet_eDebitType =
            bSet_eExtraType =
            bSet_iActivityDefaultDuiration =
            bSet_iBonType =
            bSet_iDefaultQty =
            bSet_iDeptId =
            bSet_iFlag =
            bSet_iPackageId =
            bSet_iSort =
            bSet_iSubDeptId =
            bSet_sBarcode =
            bSet_sBonCookOptions =
            bSet_sDesc =
            bSet_sRemark =
            bSet_sSubDeptDesc =
            bSet_iPack_ExtraId =
            bSet_iPack_Qty =
            bSet_iSurveyId =
                bSet_iMaxAge =  false;
        }

        /// <summary>
        /// Adult price for a level, a discount percent and a date. iWeekendDays_Extras is a
        /// day-of-week bitmask in which Sunday is 1 (2^0) and Saturday is 64 (2^6).
        /// </summary>
        public decimal GetPrice(short iPriceLevel, short iDiscount, DateTime dtDate, Int32 iWeekendDays_Extras)
        {
            bool bChild = false;
            return GetExtraPriceBy_PriceLevel(iPriceLevel, iDiscount, bChild, dtDate, iWeekendDays_Extras);
        }
        /// <summary>
        /// Passes 2001-01-01 as the date, and weekend pricing only applies to dates after it, so
        /// this overload never returns a weekend price.
        /// </summary>
        public decimal GetPrice(short iPriceLevel, short iDiscount)
        {
            bool bChild = false;
            DateTime dtDate = Convert.ToDateTime("2001-01-01");
            int iWeekendDays_Extras = 0;
            return GetExtraPriceBy_PriceLevel(iPriceLevel, iDiscount, bChild, dtDate, iWeekendDays_Extras);
        }


        /// <summary>
        /// Child counterpart of GetPrice; the same date and weekend-mask rules apply.
        /// </summary>
        public decimal GetChildPrice(short iPriceLevel, short iDiscount, DateTime dtDate, Int32 iWeekendDays_Extras)
        {
            bool bChild = true;
            return GetExtraPriceBy_PriceLevel(iPriceLevel, iDiscount, bChild, dtDate, iWeekendDays_Extras);
        }
        /// <summary>
        /// Like the short GetPrice, this fixed date rules out weekend pricing.
        /// </summary>
        public decimal GetChildPrice(short iPriceLevel, short iDiscount)
        {
            bool bChild = true;
            DateTime dtDate = Convert.ToDateTime("2001-01-01");
            int iWeekendDays_Extras = 0;
            return GetExtraPriceBy_PriceLevel(iPriceLevel, iDiscount, bChild, dtDate, iWeekendDays_Extras);
        }

        /// <summary>
        /// Worked example: _cPrice 100, _cChildPrice 0, eDebitType PerPerson, child requested.
        /// Level 2 has cPrice 120 and a stored weekend price 150, the date is a Saturday, the mask
        /// is 64 and the discount is 10. The child price becomes -1, the category sets 120 and
        /// weekend 150, and -1 resolves to 120. Saturday's bit 64 matches, so 150 is chosen, then
        /// 150 × 0.9 = 135.
        /// </summary>
        private decimal GetExtraPriceBy_PriceLevel(short iPriceLevel, short iDiscount, bool bChild, DateTime dtDate, Int32 iWeekendDays_Extras)
        {
            decimal cPrice = 0M;
            decimal cChildPrice = 0M;
            decimal cReturnValue;
            // Starts from the base values; the category lookup below may replace the price and the
            // weekend value.
            decimal cWeekendDiff = _cWeekendDiff;
            cPrice = _cPrice;
            if (bChild)
            {
                // For the two per-person debit types, a zero child price becomes the marker -1,
                // which is later replaced by the resolved adult price. Other debit types keep the
                // stored child price, so a stored 0 yields 0.
                if (eDebitType == eDebitType_t.PerPerson|| eDebitType == eDebitType_t.PerPersonEachNight)
                         cChildPrice = (_cChildPrice == 0 ? Convert.ToDecimal(-1) : _cChildPrice);
                 else
                     cChildPrice = _cChildPrice;

            }

            // Only positive category values override, so a category price of 0 keeps the base
            // price. cWeekendPrice falls back to the category's cPrice when no weekend price is
            // stored.
            if (lstPriceCategorys != null && lstPriceCategorys.ContainsKey(iPriceLevel))
            {
                try
                {
                    if (lstPriceCategorys[iPriceLevel].cPrice > 0M)
                    {
                        cPrice = lstPriceCategorys[iPriceLevel].cPrice;
                    }
                    if (lstPriceCategorys[iPriceLevel].cWeekendPrice > 0M)
                    {
                        cWeekendDiff = lstPriceCategorys[iPriceLevel].cWeekendPrice;
                    }
                }
                catch
                {
                    // If reading the entry throws, for instance because it is null, both values go
                    // back to their base ones.
                    cPrice = _cPrice;
                    cWeekendDiff = _cWeekendDiff;
                }
            }

            // Runs after the category lookup so the child inherits the level's price rather than
            // only the base price.
            if (cChildPrice == Convert.ToDecimal(-1))
            {
                cChildPrice = cPrice;
            }

            cReturnValue = (bChild ? cChildPrice : cPrice);

            // Switches only when the chosen price is positive, this level has a weekend price and
            // the date is after 2001-01-01. The day's bit must also be in the mask; Saturday is
            // DayOfWeek 6, so its bit is 2^6 = 64.
            if (cReturnValue > 0M && bHasWeekendPrice(iPriceLevel) && dtDate > Convert.ToDateTime("2001-01-01") && ((Convert.ToInt32(Math.Pow(2, Convert.ToInt32(dtDate.DayOfWeek))) & iWeekendDays_Extras) > 0))
            {
                cReturnValue = cWeekendDiff;
            }

            // iDiscount is a percent: 25 multiplies by 0.75, 0 leaves the price unchanged, 100
            // gives 0 and values above 100 give a negative result.
            cReturnValue *= 1M - (Convert.ToDecimal(iDiscount) / 100);

            return cReturnValue;
        }

        /// <summary>
        /// True only for the Lunch, Breakfast, Dinner and OtherMeal types; any other eExtraType
        /// value gives false.
        /// </summary>
        public bool IsMeal
        {
            get
            {
                if (eExtraType == RalteRia.Data.Types.eExtraType_t.Lunch)
                {
                    return true;
                }
                if (eExtraType == RalteRia.Data.Types.eExtraType_t.Breakfast)
                {
                    return true;
                }
                if (eExtraType == RalteRia.Data.Types.eExtraType_t.Dinner)
                {
                    return true;
                }
                if (eExtraType == RalteRia.Data.Types.eExtraType_t.OtherMeal)
                {
                    return true;
                }
                return false;
            }
        }
    
        /// <summary>
        /// Returns true when lstTreats is null or empty, or if the lookup throws. Otherwise it
        /// returns true only when the key is present: item 5 and treat 1200 look up "5~1200".
        /// </summary>
        public bool IsTreatExists(short iTreatItemId, long iTreatId)
        {
            try
            {
                if (lstTreats == null)
                {
                    return true;
                }
                if (lstTreats.Count == 0)
                {
                    return true;
                }
                else
                {
                    return lstTreats.ContainsKey(iTreatItemId.ToString() + "~" + iTreatId.ToString());
                }
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// With no category table, or no entry for the level, the answer depends on the base
        /// cWeekendDiff being positive. With an entry, only that entry's stored weekend price
        /// counts, so the base weekend price is ignored for that level.
        /// </summary>
        public bool bHasWeekendPrice(short iPriceLevel)
        {


            bool bReturnValue = false;
            try
            {
                if (lstPriceCategorys == null && cWeekendDiff > 0M)
                {
                    bReturnValue = true;
                }
                else if (lstPriceCategorys != null && lstPriceCategorys.ContainsKey(iPriceLevel))
                {
                    // Uses cRealWeekendPrice rather than cWeekendPrice, because the latter falls
                    // back to the category price and would be positive whenever the level has any
                    // price.
                    if (lstPriceCategorys[iPriceLevel].cRealWeekendPrice > 0M)
                    {
                        bReturnValue = true;
                    }
                }
                else if (lstPriceCategorys != null && !lstPriceCategorys.ContainsKey(iPriceLevel) && cWeekendDiff > 0M)
                {
                    bReturnValue = true;
                }
            }
            catch
            {
                bReturnValue = false;
            }
            return bReturnValue;
        }


    }
}
