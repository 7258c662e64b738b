/*
 * Represents one item, loading its core row through BCDBInterface whenever iItemId is set. Id
 * properties such as parent, invoice, mail and client ids are resolved from the chain-status bit
 * flags together with explicit overrides. Currency, VAT-free and weekend settings are read lazily
 * and cached in private fields. The data interface must be set before iItemId, otherwise nothing
 * is loaded and the chain-based ids fall back to the item's own id.
 */
using System;
using System.Data;

using System.Web;

namespace EldeTro
{
	public class CItem
	{
		/// <summary>
		/// This field is null after the parameterless constructor; then iItemId loads nothing and
		/// the lazy settings take their defaults.
		/// </summary>
		private BCDBInterface _DBInterface;
    private short _iItemId;
    private short _iParentItemId;
    private short _iInvoiceItemId;
    private short _iMailItemId;
    private short _iCallCntrItemId;
    private eItemType_t _eItemType;
    private string _sName = "";
    /// <summary>
    /// A value of -1 here, and null in _bVatFreeArea, marks a setting that has not been read yet.
    /// </summary>
    private int _iWeekendDays = -1;
    private short _iCountryCurrency = -1;
    private int _iChainStatus;
    private bool? _bVatFreeArea;

		public decimal cCallCntr_Commission;
    public int iLicenseType;
		public int iPropertyOwnerId;
	  public CItemBranch_Handle ItemBranchs = new CItemBranch_Handle();

		public CItem(BCDBInterface a_DBInterface)
		{
			_DBInterface = a_DBInterface;
		}
		public BCDBInterface DBInterface
		{
			set { _DBInterface = value; }
		}
		public CItem(){}
		public short iItemId
		{
			get { return _iItemId; }
			set
			{
				_iItemId = value;
				// Loading needs dsItem to return at least one row. Otherwise Rows[0] throws after
				// _iItemId has already been changed.
				if (_DBInterface != null)
				{
					var oItem = _DBInterface.dsItem(value).Tables[0].Rows[0];
					eItemType = (eItemType_t)Convert.ToInt32(oItem["iItemType"]);
					sName = oItem["sName"].ToString();
                    // The parent id and chain status loaded here drive iParentItemId, iMailItemId,
                    // iInvoiceItemId and iClientItemId. Cached currency, VAT and weekend values
                    // from a previous id are not cleared.
                    _iParentItemId = Convert.ToInt16(oItem["iRealParentItemId"]);
                    _iChainStatus = Convert.ToInt32(oItem["iChainStatus"]);
                    iLicenseType = Convert.ToInt32(oItem["iLicenseType"]);
                    eItemType = (eItemType_t)Convert.ToInt32(oItem["iItemType"]);
				}
			}
		}


    public string sName
    {
      get { return _sName; }
      set { _sName = value; }
    }
		public short iCountryCurrency
		{
			get {
				// A failed read, or the absence of a data interface, caches 0.
				if (_iCountryCurrency == -1)
				{
					if (_DBInterface != null)
					{
						try
						{
							_iCountryCurrency = Convert.ToInt16(_DBInterface.GetParam(iItemId, "iCountryCurrency"));
						}
						catch
						{
							_iCountryCurrency = 0;
						}
					}
					else
					{
						_iCountryCurrency = 0;
					}
				}
				return _iCountryCurrency; }
			set { _iCountryCurrency = value; }
		}
    
    public bool bVatFreeArea
    {
        get
        {
            if (!_bVatFreeArea.HasValue)
            {
                if (_DBInterface != null)
                {
                    // The setting counts as true only when its text equals "True" exactly, the
                    // output of bool.ToString(); "true" or "1" give false.
                    _bVatFreeArea = _DBInterface.GetParam(iItemId, "bVatFreeArea") == true.ToString();

                }
                else
                {
                    _bVatFreeArea = false;
                }
            }
            return Convert.ToBoolean(_bVatFreeArea);
        }
        set { _bVatFreeArea = value; }
    }


		/// <summary>
		/// Binary value of weekdays - Must use the Enum - eDayOfWeek_t
		/// </summary>
		public int iWeekendDays
		{
			get
			{
				// The weekend flags are read from iParentItemId, so chain slaves use their
				// parent's settings. Each true flag adds 2 raised to the matching eDayOfWeek_t
				// value. Any failure, or the absence of a data interface, yields the Friday plus
				// Saturday bits.
				if (_iWeekendDays == -1)
				{
					if (_DBInterface != null)
					{
						int iId = 0;
						try
						{
							bool b1 = Convert.ToBoolean(_DBInterface.GetParam(iParentItemId, "bWeekEnd_1"));
							bool b5 = Convert.ToBoolean(_DBInterface.GetParam(iParentItemId, "bWeekEnd_5"));
							bool b6 = Convert.ToBoolean(_DBInterface.GetParam(iParentItemId, "bWeekEnd_6"));
							bool b7 = Convert.ToBoolean(_DBInterface.GetParam(iParentItemId, "bWeekEnd_7"));
							if (b1) iId += Convert.ToInt32(Math.Pow(2, Convert.ToDouble(eDayOfWeek_t.Sun)));
							if (b5) iId += Convert.ToInt32(Math.Pow(2, Convert.ToDouble(eDayOfWeek_t.Fri)));
							if (b6) iId += Convert.ToInt32(Math.Pow(2, Convert.ToDouble(eDayOfWeek_t.Sat)));
							if (b7) iId += Convert.ToInt32(Math.Pow(2, Convert.ToDouble(eDayOfWeek_t.Sun_Ext)));
							_iWeekendDays = iId;
						}
						catch
						{
							_iWeekendDays = Convert.ToInt32(Math.Pow(2, Convert.ToDouble(eDayOfWeek_t.Fri)) + Math.Pow(2, Convert.ToDouble(eDayOfWeek_t.Sat)));
						}
					}
					else
					{
						_iWeekendDays = Convert.ToInt32(Math.Pow(2, Convert.ToDouble(eDayOfWeek_t.Fri)) + Math.Pow(2, Convert.ToDouble(eDayOfWeek_t.Sat)));
					}
				}
				return _iWeekendDays;
			}
			set
			{
				_iWeekendDays = value;
			}
		}

    /// <summary>
    /// iWeekendDays + weekends extra-conditions for evening prices
    /// </summary>
    public int iWeekendDays_Extras
    {
        get
        {
            int iRet = 0;
            int iWD = this.iWeekendDays;
            // Only bits 0 to 6 are read, as DayOfWeek numbers, and each is moved to the next day,
            // with Saturday wrapping to Sunday. For example, bits 5 and 6 (value 96) become bits 6
            // and 0, giving 65. Higher bits are dropped.
            for (int i = 0; i < 7; i++)
            {
                if ((Convert.ToInt32(Math.Pow(2, (double)i)) & iWD) > 0)
                {
                    DayOfWeek wd = (DayOfWeek)i;
                    if (wd == DayOfWeek.Saturday)
                    {
										wd = DayOfWeek.Sunday;
                    }
                    else
                    {
                        wd = (DayOfWeek)(i + 1);
                    }
                    iRet += Convert.ToInt32(Math.Pow(2, (double)wd));
                }
            }
            return iRet;
        }
    }


		public short iParentItemId
		{
			get
			{
				// A positive parent id is used only when the item is flagged as a chain slave;
				// otherwise the item is its own parent. iRealParentItemId ignores the slave flag.
				if (_iParentItemId > 0 &&
					(_iChainStatus & (int)eChainStatus_t.ItemSlave) > 0
					)
				{
					return _iParentItemId;
				}
				else
				{
					return _iItemId;
				}
			}
			set { _iParentItemId = value; }
		}
		public short iRealParentItemId
		{
			get
			{
				if (_iParentItemId > 0)
				{
					return _iParentItemId;
				}
				else
				{
					return _iItemId;
				}
			}
		}

    public short iMailItemId
    {
        get
        {
            // Precedence is an explicit value first, then for slaves either the item's own id or
            // its parent's depending on the SelfEMailAddOnSlave flag, and otherwise the item's own
            // id.
            if (_iMailItemId > 0)
            {
                return _iMailItemId;
            }
            else if (bSlave)
            {
                if ((_iChainStatus & (int)eChainStatus_t.SelfEMailAddOnSlave) > 0)
                {
                    return (iItemId);
                }
                else
                {
                    return (iParentItemId);
                }
            }
            else
            {
                return (iItemId);
            }
        }
        set
        {
            _iMailItemId = value;
        }
    }
		public short iCallCntrItemId
		{
			get
			{
				if (_iCallCntrItemId > 0)
				{
					return _iCallCntrItemId;
				}
				else
				{
					return iItemId;
				}
			}
			set
			{
				_iCallCntrItemId = value;
			}
		}


		public int iChainStatus
		{
			get { return _iChainStatus; }
			set { _iChainStatus = value; }
		}
		public bool bHeadOffice
		{
			get { return (_iChainStatus & (int)eChainStatus_t.HeadOffice) > 0; }
		}
		public bool bSlave
		{
			get { return (_iChainStatus & (int)eChainStatus_t.ItemSlave) > 0; }
		}

		public short iInvoiceItemId
		{
			get
			{
				// Precedence is an explicit value, then the parent when the ChainInvoice flag is
				// set, else the item's own id. For a non-slave, iParentItemId is the item's own id
				// anyway.
				if (_iInvoiceItemId > 0)
				{
					return _iInvoiceItemId;
				}
				else if ((_iChainStatus & (int)eChainStatus_t.ChainInvoice) > 0)
				{
					return (iParentItemId);
				}
				else
				{
					return (iItemId);
				}
			}
			set
			{
				_iInvoiceItemId = value;
			}
		}

		public short iClientItemId
		{
			get
			{
				// Checked case by case, this gives the same id as iParentItemId: the parent for a
				// slave with a positive parent id, and the item's own id otherwise.
				if (iParentItemId > 0 && (_iChainStatus & (int)eChainStatus_t.ItemSlave) > 0)
				{
					return iParentItemId;
				}
				else
				{
					return (iItemId);
				}
			}


		}

		public bool bForeignItem
		{
			get { return ((iChainStatus & (int)eChainStatus_t.ForeignItem) > 0); }
		}


		public int iItemType
		{
			// iItemType and eItemType read and write the same field.
			get { return (int)_eItemType; }
			set { _eItemType = (eItemType_t)value; }
		}
		public eItemType_t eItemType
		{
			get { return _eItemType; }
			set { _eItemType = value; }
		}


    /// <summary>
    /// Uses the SMSCallBack parameter when it is set. Otherwise it takes the first of sTel1 and
    /// sTel2 that passes CheckCellNo. It returns an empty string, never null, when nothing
    /// qualifies.
    /// </summary>
    public static string sGetCallBack(BCDBInterface DBInterface, short iItemId)
    {
        string sCallBack;
        sCallBack = DBInterface.GetParam(iItemId, "SMSCallBack");
        if (sCallBack == null || sCallBack == "")
        {
            // This fallback needs the item row to exist; otherwise Rows[0] throws.
            DataSet ds = DBInterface.dsItem(iItemId);
            string[] s = { ds.Tables[0].Rows[0]["sTel1"].ToString(), ds.Tables[0].Rows[0]["sTel2"].ToString() };

            if (CSmsFriendlyLinkParams.CheckCellNo(s[0]))
            {
                sCallBack = s[0];
            }
            else if (CSmsFriendlyLinkParams.CheckCellNo(s[1]))
            {
                sCallBack = s[1];
            }
        }
        if (sCallBack == null)
        {
            sCallBack = "";
        }
        return sCallBack;

    }
	}

}
