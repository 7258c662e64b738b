/*
 * Holds the in-memory models for reservation lines and their extras, invoice lines and tenders, a
 * tilde-delimited invoice detail record, invoice-to-document links, and printable confirmation
 * lines. CSubItem keeps its start date, end date and night count in step through its setters, and
 * works out vacancy from an occupancy array and the overbooking mode. BCInvoiceJoin has two
 * implementations: CInvoiceJoin_OnLine passes every call to a web service, and
 * CInvoiceJoin_OffLine builds SQL by text replacement and runs it through CMdb. ByRoomLine uses
 * -999 as a "no value" marker and writes each line as a child element of a caller-supplied XML
 * root.
 */
using System;
using System.Data;
using System.Collections;
using System.Web.Services ;
using System.Web.Services.Protocols ;
using System.Xml ;

using EZdb;
using EZMisc;

namespace GarbeZa
{
	/// <summary>
	/// One priced room or bed line of a reservation. It carries guest counts, money fields, child
	/// lists (extras, rooms, cleanings, bills, coupons) and the stay dates, and its vacancy and
	/// coupon kind are computed on read.
	/// </summary>
	public class CSubItem
	{
		#region Private Member Variables
		/// <summary>
		/// These three fields are changed together only through the dtStart, dtEnd and iNights
		/// setters. That keeps dtEnd equal to _dtStart plus (_iNights - 1) days.
		/// </summary>
		private DateTime	_dtStart;
		private DateTime	_dtEnd;
		private short		_iNights;
		#endregion

		#region Public Member Variables
		public short		iItemId;
		public int			iSubItemId;
		public int			iSIPriceMirror;
		public bool			bDorm;
		public bool			bMngByBed;
		public string		sName;
		public string		sAltName;
		public short		iRooms;
		public short		iMaxPersons;
		public short		iAdults;
		public short		iChilds;
		public short		iInfants;
		public decimal		cPrice;
		public decimal		cMidaliaCommission;
		public bool			bCoupon;
		public ArrayList	lstCoupons;
		public bool			bPaid;
		public decimal		cPaid;
		public int			iLineId;
		public short		iChangeLevel;
		public int			iChangeType;
		public short 		iLineStatus;
		public short		iResLineId;

		public short		iRoomId;
        public int          iClientId;
        public eNoVat_t     eNoVat;

		public string		sRemark;
		public string		sOperationRemark;
		public decimal		cUnitPrice;
		public decimal		cDiscount;
		public ArrayList	lstAdds;
		public ArrayList	lstRoomNames;
		public ArrayList	lstCleanings;
		public ArrayList	lstBills;
		public ArrayList	lstMonthlyPayments;
		public short		iRoomStatus;
		public bool			bAllowOverBooking;
		public eOverBooking_t eOverBooking;
		public short		iPackageId;
		public bool			bBlock;
		public bool			bStaff;
		public eBoardBase_t	eBoardBase;
		public CResNightPriceList ResNightPriceList;
		public CMealsPlan	MealsPlan;
		/// <summary>
		/// iVacancy casts each element to CDayHourOcc. A null array counts as no occupancy.
		/// </summary>
		public Array		aAllRoomsOcc ;

		public ArrayList lstRooms ;
		public ArrayList lstRooms_Index ;


		#endregion
		/// <summary>
		/// A coupon line with a positive discount offsets the price, and any other coupon line
		/// pays. Non-coupon lines report None.
		/// </summary>
		public eCouponType_t eCouponType
		{
			get
			{
				if (bCoupon)
				{
					if (cDiscount > 0)
						return 	eCouponType_t.Offsetting;
					else
						return 	eCouponType_t.Paying;
				}
				return eCouponType_t.None;
			}
		}


		public bool bIsPackageLine
		{
			get{return iPackageId != 0;}
		}

		/// <summary>
		/// Rooms still free for this line. Close always gives 0. Open with bAllowOverBooking set
		/// gives the full iRooms whatever the occupancy. Any other combination checks occupancy, as
		/// below.
		/// </summary>
		public short iVacancy
		{
			get
			{
				if (eOverBooking == eOverBooking_t.Close)
					return 0;
				else if (eOverBooking == eOverBooking_t.Open && bAllowOverBooking) 
					return iRooms ;
				else
				{
					short iMax = 0 ;
					short iUsed = 0 ;
					// Each entry's usage is its full-day count plus its peak hourly count. A
					// single entry at or above iRooms makes the whole line unavailable.
					for(int i = 0; aAllRoomsOcc != null && i < aAllRoomsOcc.Length; i++)
					{
                        CDayHourOcc Occ = (CDayHourOcc)aAllRoomsOcc.GetValue(i);
                        iUsed = Convert.ToInt16(Occ.iFullDayCount + Occ.iMaxOnHours);
						if (iUsed >= iRooms)
							return 0;
						if (iMax < iUsed)
							iMax = iUsed ;
					}
					// The free count is limited by the busiest entry. With iRooms 5 and entries
					// using 2, 3 and 1, the maximum is 3 and the result is 2.
					return Convert.ToInt16(iRooms-iMax);
				}
			}
		}

		public bool bVacancy
		{
			get{return   iVacancy > 0;}
		}

        /// <summary>
        /// Makes a new line holding the ids, dates, guest counts, prices and check times. The
        /// lists, room data and flags stay as the constructor sets them.
        /// </summary>
        public CSubItem Duplicate()
        {
            CSubItem RetVal = new CSubItem();

            RetVal.iSubItemId       = iSubItemId;
            RetVal.iSIPriceMirror   = iSIPriceMirror;
            // The order matters here. Setting dtStart first makes the new object's zero night
            // count default to 2. The dtEnd setter then recomputes iNights from the real span.
            RetVal.dtStart   = dtStart;
            RetVal.dtEnd     = dtEnd;
            RetVal.iChangeType      = iChangeType;
            RetVal.iResLineId       = iResLineId;
            RetVal.iAdults          = iAdults;
            RetVal.iChilds          = iChilds;
            RetVal.iInfants         = iInfants;
            RetVal.cDiscount        = cDiscount;
            RetVal.cUnitPrice       = cUnitPrice;
            RetVal.cPrice           = cPrice;
            RetVal.iChangeLevel     = iChangeLevel;
            RetVal.sCheckInTime     = _sCheckInTime;
            RetVal.sCheckOutTime    = _sCheckOutTime;

            return RetVal;
        }



		#region Constructors
		/// <summary>
		/// _iNights is left at 0, so the first dtStart assignment falls back to a two-night stay.
		/// iLineStatus starts at 1, and the lists start empty.
		/// </summary>
		public CSubItem()
		{
			iSIPriceMirror	= 0;
			cPrice			= 0;
			cMidaliaCommission	= 0;
			bCoupon			= false;
			bPaid			= false;
			iLineId			= 0;
			iChangeLevel	= 0;
			iLineStatus		= 1;
			iResLineId		= 0;
			iClientId		= 0;
			sRemark			= "";
			sOperationRemark= "";
			cUnitPrice		= 0;
			cDiscount		= 0;
			lstAdds			= new ArrayList();
			lstRoomNames	= new ArrayList();
			lstCleanings	= new ArrayList();
			lstBills		= new ArrayList();
			lstMonthlyPayments = new ArrayList() ;
			lstCoupons		= new ArrayList();
			bAllowOverBooking	= false;
		}
		#endregion
		#region Properties, Get/Set Methods
		public DateTime dtStart
		{
			get {return _dtStart;}
			set
			{
				_dtStart = value;
				// A zero night count becomes 2 here. A day-use line (iNights 0) must therefore get
				// dtStart before iNights, or it turns back into a two-night stay.
				if (_iNights == 0)
					_iNights = 2;
				_dtEnd = _dtStart.AddDays(_iNights-1);
			}
		}

		/// <summary>
		/// Moves dtEnd and keeps dtStart. A start on day 10 with 3 nights gives dtEnd on day 12. A
		/// value of 0 puts dtEnd the day before dtStart, which is what bDayUse checks for.
		/// </summary>
		public short iNights
		{
			get {return _iNights;}
			set
			{
				_iNights = value;
				_dtEnd = _dtStart.AddDays(_iNights-1);
			}
		}

		/// <summary>
		/// This is the reverse of the iNights setter. The night count is the whole-day span plus
		/// one, so an end one day after the start gives 2.
		/// </summary>
		public DateTime dtEnd
		{
			get {return _dtEnd;}
			set
			{
				_dtEnd = value;
				TimeSpan dSpan = _dtEnd - _dtStart;
				_iNights = Convert.ToInt16(dSpan.Days+1);
			}
		}

        string _sCheckInTime = "";
        string _sCheckOutTime = "";

		/// <summary>
		/// Stores the time in the culture's short time form. The value is parsed against a fixed
		/// date, and any value that will not parse falls back to midnight.
		/// </summary>
		public string sCheckInTime
		{
			get { return _sCheckInTime; }
			set
			{
                DateTime dt;
                try
                {
                    dt = Convert.ToDateTime("2001-01-01 " + value);
                }
                catch
                {
                    dt = Convert.ToDateTime("2001-01-01");
                }
				// An empty value is checked only after parsing, so it clears the stored time
				// instead of being stored as midnight.
				if (value.Length == 0)
				{
					_sCheckInTime = "";
					return;
				}
				_sCheckInTime = dt.ToShortTimeString();
			}
		}

		public string sCheckOutTime
		{
			get { return _sCheckOutTime; }
			set
			{
                DateTime dt;
                try
                {
                    dt = Convert.ToDateTime("2001-01-01 " + value);
                }
                catch
                {
                    dt = Convert.ToDateTime("2001-01-01");
                }
				if (value.Length == 0)
				{
					_sCheckOutTime = "";
					return;
				}
				_sCheckOutTime = dt.ToShortTimeString();
			}
		}

		/// <summary>
		/// With no stored check-in time, the getter defaults to 15:00 on the start date.
		/// </summary>
		public DateTime dtCheckIn
		{
			get {return Convert.ToDateTime(_dtStart.ToShortDateString() + " " + (_sCheckInTime.Length == 0 ? "15:00" : _sCheckInTime)); }
			set
			{
				// This setter writes _dtStart directly, so dtEnd and iNights keep their old
				// values.
				_dtStart = Convert.ToDateTime(value.ToShortDateString());
				_sCheckInTime = value.ToShortTimeString();
			}
		}

		public DateTime dtCheckOut
		{
			// Check-out falls on the day after dtEnd, at 11:00 unless another time is stored. Day
			// 12 as dtEnd gives a check-out on day 13. The setter reverses this by taking one day
			// off.
			get {return Convert.ToDateTime(_dtEnd.AddDays(1).ToShortDateString() + " " + (_sCheckOutTime.Length == 0 ? "11:00" : _sCheckOutTime)); }
			set
			{
				_dtEnd = Convert.ToDateTime(value.AddDays(-1).ToShortDateString());
				_sCheckOutTime = value.ToShortTimeString();
			}
		}

		/// <summary>
		/// True only when dtEnd comes before dtStart, which happens with a night count of 0.
		/// </summary>
		public bool bDayUse
		{
			get { return dtStart > dtEnd; }
		}
		#endregion
	}

	/// <summary>
	/// An extra charge attached to a reservation: its quantities and adult/child prices, coupon
	/// references, activities, meal timing and package membership.
	/// </summary>
	public class CAdd
	{
		public short		iItemId;
		public short		iExtraId;
		public string		sDesc;
		public decimal		cPrice;
		public decimal		cMidaliaCommission;
		public short		iQty;
		public short		iQty_Adult;
		public short		iQty_Child;
		public decimal		cUnitPrice;
		public decimal		cUnitPrice_Adult;
		public decimal		cUnitPrice_Child;
		public decimal		cDiscount;
		public string		sRemark;
		public bool			bPaid;
		public decimal		cPaid;
		public int			iLineId;
		public short		iChangeLevel;
		public int			iLineStatus;
		public short		iResLineId;
		public short		iCurrency;
		public string		sdtTime;
		public DateTime		dtValue;
		public eDebitType_t	eDebitType;
		public eExtraType_t	    eExtraType;
        public ArrayList	lstMealsTiming;

		public bool			bCoupon;
		public short		iCouponItemId;
		public short		iCouponId;
		public string		sCouponNo;
		public ClstActivities	lstActivities;
		public int      	iReservationLineId;
		public short		iPackageId;
		public bool			bIsPackageHeader;
        public int          iPackageParentLineId;
		public bool			bBonPrinted;
        public int          iSubItemId;
        public short        iRoomId;
		public ArrayList	lstMonthlyPayments;
        public bool         bTuristNoVat;

		/// <summary>
		/// Unlike CSubItem, a line counts as part of a package only when the id is positive and the
		/// line is not the package's header row.
		/// </summary>
		public bool bIsPackageLine
		{
			get{ return iPackageId > 0 && !bIsPackageHeader;}
		}
		
		public bool bIsActivity
		{
			// An activity needs a non-empty activity list whose first entry has a non-zero
			// activity id. Later entries are not checked.
			get { return lstActivities != null && lstActivities.lst.Count > 0 && ((CActivityLine)lstActivities.lst[0]).iActivityId != 0;}
		}
		public bool bIsMeal	
		{
			get{return 	eExtraType == eExtraType_t.LunchOnce ||
				eExtraType == eExtraType_t.DinnerOnce ||
				eExtraType == eExtraType_t.LunchCont ||
				eExtraType == eExtraType_t.DinnerCont;}
		}

		/// <summary>
		/// The constructor sets sdtTime to an empty string, so a new extra has no timing until a
		/// time text is assigned.
		/// </summary>
		public bool bTiming
		{
			get {return sdtTime.Length > 0;}
		}


		/// <summary>
		/// Defaults to one unit, active status 1, zero money, no activities and an empty meal
		/// timing list.
		/// </summary>
		public CAdd()
		{
			sDesc			= "";
			cPrice			= Convert.ToDecimal(0);
			cUnitPrice		= Convert.ToDecimal(0);
			cDiscount		= Convert.ToDecimal(0);
			iQty			= 1;
			sRemark			= "";
			bPaid			= false;
			iLineId			= 0;
			iChangeLevel	= 0;
			iLineStatus		= 1;
			iResLineId		= 0;
			iReservationLineId = 0;
			sdtTime			= "";
			lstMealsTiming	= new ArrayList();

			iCouponId		= 0;

			sCouponNo		= "";
			lstActivities	= null;
			dtValue			= dt.Now();
		}
	}

	/// <summary>
	/// One payment tender on an invoice. ToString gives a one-line field dump.
	/// </summary>
	public class CInvoiceTenderLine
	{
		public short	iTenderId;
		public decimal	cAmount;
		public string	sDetails;
		public short	iCurrency;
		/// <summary>
		/// A rate of 1 is used unless the caller sets another.
		/// </summary>
		public decimal	cExchangeRate = 1;
		public string	sSlipXml = "";

		override public string ToString()
		{
			string sRet="" ;
			sRet += " iTenderId:" + iTenderId.ToString();
			sRet +=	" cAmount:" + cAmount.ToString();
			sRet +=	" sDetails:" + sDetails.ToString();
			sRet +=	" iCurrency:" + iCurrency.ToString();
			sRet +=	" cExchangeRate:" + cExchangeRate.ToString();
			return sRet ;
		}


	}

	/// <summary>
	/// One line of an invoice, with its tax deal type, source document, reference, quantity,
	/// pricing and currency.
	/// </summary>
	public class CInvoiceLine
	{
		public short iResItemId;
		public eTaxDealType_t eTaxDealType = eTaxDealType_t.Normal;
		public decimal cPrice;
		public bool bIsReservationLine;
		public int iLineId;
		public bool bInclude;
		public string sDesc;

		public eTaxBaseDocType_t    eTaxBaseDocType;
		public int							iBaseDocId;
		public eRefType_t			eRefType;
		public int							iRefId;
        public int                          iRefId2;
        public short                        iRefRoomId;
		public int							iItemInternalKey;
		public decimal						cUnitPrice;
		public short 						iQty = 1;
		public decimal						cDiscount;
		public decimal                      cDiscountPercent;
		public short						iCurrency;
		public decimal						cVat;
		public decimal						cExchangeRate = 1;
		public bool							bMonthlyPayment;
		public short						iPaymentIndex;
		public short						iPriceLevel;

        /// <summary>
        /// Exposes eRefType as its numeric value. Reading and writing through the cast leaves the
        /// enum field as the single stored value.
        /// </summary>
        public short iRefType
        {
            set { eRefType = (eRefType_t)value; }
            get { return (short)eRefType; }
        }



		/// <summary>
		/// Field dump for logging. The reference type is printed as its numeric enum value, not its
		/// name.
		/// </summary>
		public string ToString()
		{
			string sRet="" ;
			sRet += " iResItemId:" + iResItemId.ToString();
			sRet +=	" cPrice:" + cPrice.ToString();
			sRet +=	" bIsReservationLine:" + bIsReservationLine.ToString();
			sRet +=	" iLineId:" + iLineId.ToString();
			sRet +=	" bInclude:" + bInclude.ToString();
			sRet +=	" sDesc:" + sDesc.ToString();
			sRet +=	" eTaxDealType:" + eTaxDealType.ToString();
			sRet +=	" eTaxBaseDocType:" + eTaxBaseDocType.ToString();
			sRet +=	" iBaseDocId:" + iBaseDocId.ToString();
			sRet +=	" iRefType:" + ((int)eRefType).ToString();
			sRet +=	" iRefId:" + iRefId.ToString();
			sRet +=	" iRefRoomId:" + iRefRoomId.ToString();
			sRet +=	" iItemInternalKey:" + iItemInternalKey.ToString();
			sRet +=	" iQty:" + iQty.ToString();
			sRet +=	" cUnitPrice:" + cUnitPrice.ToString();
			sRet +=	" cVat:" + cVat.ToString();
			sRet +=	" cDiscount:" + cDiscount.ToString();
			sRet +=	" iCurrency:" + iCurrency.ToString();
			sRet +=	" cExchangeRate:" + cExchangeRate.ToString();
			return sRet ;
		}
		
	}


	/// <summary>
	/// Customer and cash-bill details stored as one tilde-separated string. FromString and ToString
	/// use the same field order.
	/// </summary>
	public class CInvFixedDetails
	{
		public string sHPNumber = "";
		public string sWaiterName;
		public string sInvoiceBusinessName = "";
		public string sFullName = "";
		public string sTel1 = "";
		public string sAddress = "";
		public string sAddress2 = "";
		public string sZipCode = "";
		public string sID = "";
		public int iClientId;
		public int iCashRibbonTrackId;
		public short iWaiterId;
		public short iDiners;
		public short iHPItemId;

		/// <summary>
		/// Reads fields by position. The first nine are required, a cash-bill group of four and an
		/// item id may follow, and a problem in any part ends parsing silently.
		/// </summary>
		public void FromString(string sInvFixedDetails)
		{
			//  ~sHPNumber~sInvoiceBusinessName~iClientId~sFullName~sTel1~sAddress~sAddress2~sZipCode~sID
			string[] vals = sInvFixedDetails.Split(Convert.ToChar("~"));

			// i moves one slot per field. If a conversion or index fails, the fields read before
			// it keep their new values and the rest keep their old ones.
			int i = 0;
			try
			{
				// Header
				sHPNumber = vals[i++];

				// Reservation Client
				sInvoiceBusinessName = vals[i++];
				iClientId = Convert.ToInt32( vals[i++]);
				sFullName = vals[i++];
				sTel1 = vals[i++];
				sAddress = vals[i++];
				sAddress2 = vals[i++];
				sZipCode = vals[i++];
				sID = vals[i++];

                // A nine-field string ends here, leaving the cash-bill and HP fields unchanged.
                if (i < vals.Length)
                {
                    // Cash Bill
                    try
                    {
                        iCashRibbonTrackId = Convert.ToInt32(vals[i++]);
                        sWaiterName = vals[i++];
                        iWaiterId = Convert.ToInt16(vals[i++]);
                        iDiners = Convert.ToInt16(vals[i++]);
                    }
                    catch { }

                    // HP
                    if (i < vals.Length)
                    {
                        try
                        {
                            iHPItemId = Convert.ToInt16(vals[i++]);
                        }
                        catch { }
                    }

                }
			}
			catch
			{
			}
		}



		/// <summary>
		/// Always writes all fourteen fields, so the output parses fully with FromString.
		/// </summary>
		override public string ToString()
		{
			// ~sHPNumber~sInvoiceBusinessName~iClientId~sFullName~sTel1~sAddress~sAddress2~sZipCode~sID
			string sRetVal = "";
			sRetVal = sHPNumber;
			sRetVal += "~" + sInvoiceBusinessName;
			sRetVal += "~" + iClientId.ToString();
			sRetVal += "~" + sFullName;
			sRetVal += "~" + sTel1;

			// Addresses are cut to 30 characters. A longer address does not come back whole from a
			// round trip.
			sRetVal += "~" + (sAddress.Length > 30 ? sAddress.Substring(0, 30) : sAddress);
			sRetVal += "~" + (sAddress2.Length > 30 ? sAddress2.Substring(0, 30) : sAddress2);
			sRetVal += "~" + sZipCode;
			sRetVal += "~" + sID;

			// Cash Bill
			sRetVal += "~" + iCashRibbonTrackId.ToString();
			// sWaiterName has no default. When it is null, the concatenation writes an empty
			// field.
			sRetVal += "~" + sWaiterName;
			sRetVal += "~" + iWaiterId.ToString();
			sRetVal += "~" + iDiners.ToString();

			// HP
			sRetVal += "~" + iHPItemId.ToString();

			return sRetVal;
		}
	}

	/// <summary>
	/// The shared contract for linking documents (base invoice and later document) per item.
	/// Subclasses decide whether the links go to a web service or to a local database.
	/// </summary>
	public abstract class BCInvoiceJoin		// Bases Class
	{
		protected short			_iItemId;
		public abstract bool InsLine(short iItemId, int iBaseInvInternalKey, int iInvInternalKey, decimal cAmount);
		/// <summary>
		/// The short overload records the link with an amount of 0.
		/// </summary>
		public bool InsLine(short iItemId, int iBaseInvInternalKey, int iInvInternalKey)
		{
			return InsLine(iItemId, iBaseInvInternalKey, iInvInternalKey, 0);
		}
		public abstract bool UpdAfterInvoiceCanceled(short iItemId, int iBaseInvInternalKey);
		public abstract bool UpdAfterRecieptCanceled(short iItemId, int iInvInternalKey);
	}

	/// <summary>
	/// Passes each operation through to the web service unchanged and returns the service's boolean
	/// result.
	/// </summary>
	public class CInvoiceJoin_OnLine : BCInvoiceJoin	// OnLine Class
	{
		protected CWebService	_Service;
		public CInvoiceJoin_OnLine(CWebService a_Service, short a_iItemId)
		{
			this._Service	= a_Service;
			this._iItemId	= a_iItemId;
		}
		public override bool InsLine(short iItemId, int iBaseInvInternalKey, int iInvInternalKey, decimal cAmount)
		{
			return _Service.InvoiceJoin_InsUpdLine(iItemId, 0, iBaseInvInternalKey, iInvInternalKey, cAmount);
		}
		public override bool UpdAfterInvoiceCanceled(short iItemId, int iBaseInvInternalKey)
		{
			return _Service.InvoiceJoin_UpdAfterInvoiceCanceled(iItemId, iBaseInvInternalKey);
		}
		public override bool UpdAfterRecieptCanceled(short iItemId, int iInvInternalKey)
		{
			return _Service.InvoiceJoin_UpdAfterRecieptCanceled(iItemId, iInvInternalKey);
		}
	}

	/// <summary>
	/// Writes invoice links straight into the local InvoiceJoin tables through CMdb, returning
	/// false and logging on any exception.
	/// </summary>
	public class CInvoiceJoin_OffLine : BCInvoiceJoin
	{
		protected CMdb	_mdb;
		public CInvoiceJoin_OffLine(CMdb a_mdb, short a_iItemId)
		{
			this._mdb		= a_mdb;
			this._iItemId	= a_iItemId;
		}
		public override bool InsLine(short iItemId, int iBaseInvInternalKey, int iInvInternalKey, decimal cAmount)
		{
			string		sSql;
			int			iInvoiceJoinId;
			bool		bRet;
			
			try
			{
				// Line ids are allocated per item as the current maximum plus one.
				sSql = "select max(iLineId) from InvoiceJoin where iItemId = @iItemId";
				sSql = sSql.Replace("@iItemId",iItemId.ToString());
				try
				{
					iInvoiceJoinId = Convert.ToInt32(_mdb.ExecuteScaler(sSql));
				}
				catch 
				{
					// If the item has no rows, the conversion fails and the count starts from 0,
					// so the first line id is 1.
					iInvoiceJoinId = 0;
				}
				iInvoiceJoinId ++;		
				
				// New links are inserted active (status 1), with dtRepl stamped as text in the
				// yyyy-MM-dd HH:mm:ss form.
				sSql = "insert into InvoiceJoin (iLineId, iItemId, iLineStatus, iBaseInvInternalKey, iInvInternalKey, cInvAmount, dtRepl) Values (@iLineId, @iItemId, 1, @iBaseInvInternalKey, @iInvInternalKey, @cAmount, '@dtNow')";
				sSql = sSql.Replace("@iLineId",  iInvoiceJoinId.ToString());
				sSql = sSql.Replace("@iItemId",  iItemId.ToString());
				sSql = sSql.Replace("@iBaseInvInternalKey",  iBaseInvInternalKey.ToString());
				sSql = sSql.Replace("@iInvInternalKey",  iInvInternalKey.ToString());
				sSql = sSql.Replace("@cAmount",  CMisc.ToString(cAmount));
				sSql = sSql.Replace("@dtNow",  dt.Now().ToString("yyyy-MM-dd HH:mm:ss"));
				bRet = _mdb.ExecuteSQL(sSql);
			}
			catch(Exception ex)
			{
				bRet = false;
				CLogger.LogErr("InvoiceJoin.InsLine", ex);
			}
			return bRet ;
		}
		/// <summary>
		/// Handles a cancelled base invoice in two steps. It deactivates the header-join rows of
		/// the linked invoice-receipt, then deactivates every join line from the base to any
		/// document that is not a return. bRet ends up holding the result of the last statement
		/// run, or true if none ran.
		/// </summary>
		public override bool UpdAfterInvoiceCanceled(short iItemId, int iBaseInvInternalKey)
		{
			string		sSql;
			bool		bRet = true;
			int			iInvInternalKey2 = 0;

		
			int iCount = 0;
			try
			{
				// Finds the active invoice-receipt document linked to this base invoice. If no
				// such row exists, the conversion fails and the key stays 0.
				sSql = "select IJ.iInvInternalKey from InvoiceJoin as IJ inner join InvoiceHeader as IH2 on IJ.iItemId = IH2.iItemId and IJ.iInvInternalKey = IH2.iInvoiceInternalKey " +
					"where IJ.iItemId = @iItemId and IJ.iLineStatus = 1 and IJ.iBaseInvInternalKey = @iBaseInvInternalKey and IH2.iInvoiceType = " + (int)eDocType_t.InvoiceReceipt;
				sSql = sSql.Replace("@iItemId",   iItemId.ToString());
				sSql = sSql.Replace("@iBaseInvInternalKey",   iBaseInvInternalKey.ToString());
				try
				{
					iInvInternalKey2 = Convert.ToInt32(_mdb.ExecuteScaler(sSql));	//this is the exsiting invoice
				}
				catch{}

				// The header-join rows are counted only when a linked invoice-receipt was found.
				if (iInvInternalKey2 > 0)
				{
					sSql = "select count(iInvInternalKey) from  InvoiceHeaderJoin where iItemId = @iItemId and iLineStatus = 1 and iInvInternalKey = @iInvInternalKey and iInvoiceType = " + (int)eDocType_t.InvoiceReceipt ;
					sSql = sSql.Replace("@iItemId",  iItemId.ToString());
					sSql = sSql.Replace("@iInvInternalKey",  iInvInternalKey2.ToString());
					iCount = Convert.ToInt32(_mdb.ExecuteScaler(sSql));
				}

                // Without any active header-join rows for that document, the update is skipped.
                if (iCount > 0)
                {
                    sSql = "update InvoiceHeaderJoin set iLineStatus = 0 where iItemId = @iItemId and iInvInternalKey = @iInvInternalKey and iInvoiceType = " + (int)eDocType_t.InvoiceReceipt;
                    sSql = sSql.Replace("@iItemId", iItemId.ToString());
                    sSql = sSql.Replace("@iInvInternalKey", iInvInternalKey2.ToString());
                    bRet = _mdb.ExecuteSQL(sSql);
                }

				// This selection does not filter on iLineStatus, so lines that are already
				// inactive are set to 0 again.
				sSql = "select iLineId from InvoiceJoin as IJ inner join InvoiceHeader as IH2 on IJ.iItemId = IH2.iItemId and IJ.iInvInternalKey = IH2.iInvoiceInternalKey " +
					"where IJ.iItemId = @iItemId and IJ.iBaseInvInternalKey = @iBaseInvInternalKey and IH2.iInvoiceType <> " + (int)eDocType_t.InvoiceReturn;

				sSql = sSql.Replace("@iItemId",   iItemId.ToString());
				sSql = sSql.Replace("@iBaseInvInternalKey",   iBaseInvInternalKey.ToString());
				DataSet ds = _mdb.ds(sSql);
				// Each matching line is updated separately by item id and line id.
				for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
				{
					sSql = "update InvoiceJoin set iLineStatus = 0 where iItemId = @iItemId and iLineId = @iLineId";
					sSql = sSql.Replace("@iItemId",   iItemId.ToString());
					sSql = sSql.Replace("@iLineId",   ds.Tables[0].Rows[i]["iLineId"].ToString());
					bRet = _mdb.ExecuteSQL(sSql);
				}
			}
			catch(Exception ex)
			{
				bRet = false;
				CLogger.LogErr("InvoiceJoin.UpdAfterInvoiceCanceled", ex);
			}

			return bRet ;
		}
		/// <summary>
		/// Deactivates every join line that points at the cancelled document, whatever its base
		/// invoice.
		/// </summary>
		public override bool UpdAfterRecieptCanceled(short iItemId, int iInvInternalKey)
		{
			string		sSql;
			bool		bRet;
			
			try
			{
				sSql = "update InvoiceJoin set iLineStatus = 0 where iItemId = @iItemId and iInvInternalKey = @iInvInternalKey";
				sSql = sSql.Replace("@iItemId", iItemId.ToString());
				sSql = sSql.Replace("@iInvInternalKey", iInvInternalKey.ToString());
				bRet = _mdb.ExecuteSQL(sSql);
			}
			catch(Exception ex)
			{
				bRet = false;
				CLogger.LogErr("InvoiceJoin.UpdAfterRecieptCanceled", ex);
			}

			return bRet ;
		}
	}

	/// <summary>
	/// One printable line of a confirmation grouped by room. It is rendered by writing its fields
	/// as XML elements.
	/// </summary>
	public class ByRoomLine
	{
		public eResConfLineType_t	eLineType;
		public string		sDesc = "";
		public string		sDescDate = "";
		public string		sDescTime = "";
		public bool			bTotal;
		public bool			bGrandTotal;
		public bool			bBold;
		/// <summary>
		/// -999 means "no value" in each numeric field. Xsl writes it out as raw text instead of
		/// formatting it.
		/// </summary>
		public short		iQty = -999;
		public decimal		cUnitPrice = -999;
		public decimal		cPrice = -999;
		public decimal		cDiscount = -999;
		public short		iCurrency = -999;
		public eFontSize_t	eFontSize = eFontSize_t.Medium;
		public string		sDate ="";
		public bool			bUpperDevideLine;

		/// <summary>
		/// Appends one Line element under RootNode with its children in a fixed order. Booleans are
		/// written as "1" or "0".
		/// </summary>
		public void Xsl(ref XmlDocument xmlDoc,ref XmlElement RootNode, CInfoToken _Token, CMdb _mdb, eLang_t eLang)
		{
			XmlElement RecNode;

			XmlElement OutLineNode = xmlDoc.CreateElement("Line");
			RootNode.AppendChild(OutLineNode);
			
			RecNode = xmlDoc.CreateElement("eLineType");
			XmlText RecVal = xmlDoc.CreateTextNode(((int)eLineType).ToString());
			RecNode.AppendChild(RecVal);
			OutLineNode.AppendChild(RecNode);

			RecNode = xmlDoc.CreateElement("sDesc");
			RecVal = xmlDoc.CreateTextNode(sDesc);
			RecNode.AppendChild(RecVal);
			OutLineNode.AppendChild(RecNode);

			RecNode = xmlDoc.CreateElement("sDescDate");
			RecVal = xmlDoc.CreateTextNode(sDescDate);
			RecNode.AppendChild(RecVal);
			OutLineNode.AppendChild(RecNode);

			RecNode = xmlDoc.CreateElement("sDescTime");
			RecVal = xmlDoc.CreateTextNode(sDescTime);
			RecNode.AppendChild(RecVal);
			OutLineNode.AppendChild(RecNode);

			RecNode = xmlDoc.CreateElement("iQty");
			RecVal = xmlDoc.CreateTextNode(iQty.ToString());
			RecNode.AppendChild(RecVal);
			OutLineNode.AppendChild(RecNode);

			RecNode = xmlDoc.CreateElement("cUnitPrice");
			// Real amounts use the N2 format, which is culture-dependent. In en-US, 1234.5 becomes
			// "1,234.50".
			RecVal = xmlDoc.CreateTextNode(cUnitPrice == -999 ? cUnitPrice.ToString() : cUnitPrice.ToString("N2"));
			RecNode.AppendChild(RecVal);
			OutLineNode.AppendChild(RecNode);

			RecNode = xmlDoc.CreateElement("cDiscount");
			RecVal = xmlDoc.CreateTextNode(cDiscount == -999 ? cDiscount.ToString() : cDiscount.ToString("N2"));
			RecNode.AppendChild(RecVal);
			OutLineNode.AppendChild(RecNode);

			RecNode = xmlDoc.CreateElement("cPrice");
			string sPrice="";
			// Two more price markers are recognised. -888 prints the translated word for a coupon,
			// and -777 prints the coupon and agent words joined by " - ".
			sPrice = cPrice == -999 ? cPrice.ToString() : cPrice == -888 ? _mdb.Translate("Coupon",eLang) : cPrice == -777 ? _mdb.Translate("Coupon",eLang) + " - " +  _mdb.Translate("Agent",eLang) : cPrice.ToString("N2");
			RecVal = xmlDoc.CreateTextNode(sPrice);
			RecNode.AppendChild(RecVal);
			OutLineNode.AppendChild(RecNode);

			RecNode = xmlDoc.CreateElement("iCurrency");
			RecVal = xmlDoc.CreateTextNode(iCurrency.ToString());
			RecNode.AppendChild(RecVal);
			OutLineNode.AppendChild(RecNode);

			RecNode = xmlDoc.CreateElement("sCurrencySymbol");
			// The symbol lookup runs even when iCurrency is still -999.
			RecVal = xmlDoc.CreateTextNode(_Token.GetCurrencySymbol(iCurrency));
			RecNode.AppendChild(RecVal);
			OutLineNode.AppendChild(RecNode);

			RecNode = xmlDoc.CreateElement("eFontSize");
			RecVal = xmlDoc.CreateTextNode(((int)eFontSize).ToString());
			RecNode.AppendChild(RecVal);
			OutLineNode.AppendChild(RecNode);

			RecNode = xmlDoc.CreateElement("bTotal");
			RecVal = xmlDoc.CreateTextNode(bTotal ? "1" : "0");
			RecNode.AppendChild(RecVal);
			OutLineNode.AppendChild(RecNode);

			RecNode = xmlDoc.CreateElement("bGrandTotal");
			RecVal = xmlDoc.CreateTextNode(bGrandTotal ? "1" : "0");
			RecNode.AppendChild(RecVal);
			OutLineNode.AppendChild(RecNode);

			RecNode = xmlDoc.CreateElement("bBold");
			RecVal = xmlDoc.CreateTextNode(bBold ? "1" : "0");
			RecNode.AppendChild(RecVal);
			OutLineNode.AppendChild(RecNode);
			

			RecNode = xmlDoc.CreateElement("sDate");
			// An empty date is written as -999, matching the numeric "no value" marker.
			RecVal = xmlDoc.CreateTextNode(sDate.Length == 0 ? "-999" : sDate);
			RecNode.AppendChild(RecVal);
			OutLineNode.AppendChild(RecNode);

			RecNode = xmlDoc.CreateElement("bUpperDevideLine");
			RecVal = xmlDoc.CreateTextNode(bUpperDevideLine ? "1" : "0");
			RecNode.AppendChild(RecVal);
			OutLineNode.AppendChild(RecNode);
		}

		public ByRoomLine(){}
	}
}
