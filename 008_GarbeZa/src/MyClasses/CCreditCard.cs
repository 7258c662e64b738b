using System;

using EldeTro;
using EZdb;
using EZMisc;
using CalvoNix;
using GarbeZa.ZCredit_Pci;
using EzApi.Iface;
using GalvaRix.CreditCard;
using RalteRia.Data.Types;

namespace GarbeZa.MyClasses
{
    public class CCreditCard : IEzCreditServiceUser
    {
        public enum eCCPaymentType_t
        {
            Regular = 1
           ,Payments = 2
           ,Credit = 3
        }
        private eCC_ActionType_t _eActionType;
        private string _sTermNo;
        private string _sTermPwd;

        // in
        private eCCType _eCardCredCompany;
        private eCCType _eClearCredCompany;
        private String _sCardNumber;
        private String _sCCNumber_ByMagneticReader;
        private String _sExpirationYear;
        private String _sExpirationMonth;
        private String _sOwnerId;
        private String _sOwnerFullName = "";
        private String _sCVV;
        private string _sVaucherNumber = "";           // out
        private string _sAuthorizationNumber;
        private string _sObligoNumber;
        private decimal _cAmount = 0;
        private decimal _cFirstPayment = 0;
        private decimal _cOtherPayments = 0;
        private eCCPaymentType_t _ePaymentType;
        private int _iPayments = 0;
        private short _iCurrency = 0;
        private string _sRemark;
        private string _sStatus = "";
        private string _sCreditCardName = "";
        private string _sActionType = "";
        private bool _bIsTuristCard = false;

        private int _iRetVal_Code = 0;
        private string _sRetVal_Msg;
        private string _sPciToken = "";
        private bool _bIsCustomerPresent = false;
        private int _iMilliTimeout;
        private bool _EzToken;
        private string _TransactionUniqueID;
        private bool _CreditTokenSupport;
        private bool _NeedToken;

        public enum eValidateRetVal
        {
            Success
           ,NotValidCardNumber
           ,NotValidOwnerId
           ,NotValidShva
           ,NoOwnerName
           ,NoCVV
           ,NotValidCVV
           ,WrongCardNumber
           ,WrongCvvOrOwnerId
           ,WrongExparationDate
           ,NoConnerctionToShva
        }

        public string TransactionUniqueID { set { _TransactionUniqueID = value; } }

        public string sOwnerFullName { set { _sOwnerFullName = value; } }
        public string sCardNumber
        {
            get
            {
                CLogger.LogErr(string.Format("CCreditCard:sCardNumber:get {0}", MaskForLog(_sCardNumber)));
                if(string.IsNullOrEmpty(_sCardNumber))
                {
                    return "";
                }
                if (string.IsNullOrEmpty(_sPciToken))
                {
                    return _sCardNumber;
                }
                return "XXXX-XXXX-" + _sCardNumber.Substring(_sCardNumber.Length - 4, 4);
            }
            set {
                _sCardNumber = value;
                CLogger.LogErr(string.Format("CCreditCard:sCardNumber:set {0}", MaskForLog(_sCardNumber)));
            } 
        }
		public string sFormatCardNumber
		{
			get
			{
				string retVal = sCardNumber;
				if (sCardNumber.Length > 4)
				{
					retVal = "XXXX-XXXX-" + sCardNumber.Substring(sCardNumber.Length - 4, 4);
				}
                CLogger.LogErr(string.Format("CCreditCard:sFormatCardNumber:get {0}", retVal));

				return retVal;
			}
		}
        public string sCCNumber_ByMagneticReader { get { return _sCCNumber_ByMagneticReader; } set { _sCCNumber_ByMagneticReader = value; } }
        public String sExpirationYear
        {
            get
            {
                return _sExpirationYear;
            }
            set
            {
                if (value.Length == 2) // YY is last 2 digit
                {
                    _sExpirationYear = value;
                }
                else
                {
                    _sExpirationYear = value.Substring(2, 2);
                }
            }
        }
        public String sExpirationMonth
        {
            get
            {
                return _sExpirationMonth;
            }
            set
            {
                if (value.Length == 2) // MM is last 2 digit
                {
                    _sExpirationMonth = value;
                }
                else
                {
                    _sExpirationMonth = "0" + value;
                }
            }
        }
        public String sOwnerId { get { return _sOwnerId; } set { _sOwnerId = value; } }
        public String sCVV { set { _sCVV = value; } }
        public eCCType eCardCredCompany { get { return _eCardCredCompany; } set { _eCardCredCompany = value; } }
        public eCCType eClearCredCompany { get { return _eClearCredCompany; } }
        public string sVaucherNumber { get { return _sVaucherNumber; } }
        public decimal cAmount { get { return _cAmount; } set { _cAmount = value; } }
        public decimal cFirstPayment { get { return _cFirstPayment; } set { _cFirstPayment = value; } }
        public decimal cOtherPayments { get { return _cOtherPayments; } set { _cOtherPayments = value; } }
        public eCCPaymentType_t ePaymentType { get { return _ePaymentType; } set { _ePaymentType = value; } }
        public int iPayments { get { return _iPayments; } set { _iPayments = value; } }
        public short iCurrency { get { return _iCurrency; } set { _iCurrency = value; } }
        public string sRemark
        {
            set
            {
                if (value.Length > 19
                   )
                {
                    _sRemark = value.Substring(0, 19);
                }
                else
                {
                    _sRemark = value;
                }
            }
        }
        public string sTermNo{ set{ _sTermNo = value; } }
        public string sTermPwd{ set{ _sTermPwd = value; }}
        public eCC_ActionType_t eActionType{set{ _eActionType = value; }}
        public string sAuthorizationNumber{ get{ return _sAuthorizationNumber; } set { _sAuthorizationNumber = value;} }
        public string sObligoNumber { set { _sObligoNumber = value; } }
        public string sStatus { get { return _sStatus; } }
        public string sCreditCardName { get { return _sCreditCardName; } }
        public string sActionType { get { return _sActionType; } }
        public string sPciToken { get { return _sPciToken; } set { _sPciToken = value; } }
        public bool bIsTuristCard { get { return _bIsTuristCard; } }
        public int iRetVal_Code { get { return _iRetVal_Code; } }
        public string sRetVal_Msg { get { return _sRetVal_Msg; } }
        public bool bIsCustomerPresent { set { _bIsCustomerPresent = value; } }
        public int iMilliTimeout { set { _iMilliTimeout = value; } }

        public void MakePaymentThread()
        {
            _sStatus = MakePayment();
        }


        public string MakePayment()
        {
#if DEBUG
            // THIS IS FOR TESTS ONLY: for testing crash recovery functions
            if (_sOwnerId == "987654321")
            {
                _sVaucherNumber = "test";
                if (_eActionType == eCC_ActionType_t.ctOnePayment_CreditCard || _eActionType == eCC_ActionType_t.ctOnePayment_Isracredit)
                {
                    _sAuthorizationNumber = "test";
                }

                _sCreditCardName = "test";
                _sActionType = "01";
                _eCardCredCompany = eCCType.AmericanExpress;
                _eClearCredCompany = eCCType.IsraCard;

                return "000";
            }
#endif

            return _MakePayment_ZCredit();

        }//end MakePayment()

        private string _MakePayment_ZCredit()
        {
            string sCardExp = _sExpirationMonth + _sExpirationYear;
            bool bSuccess;
            string sRetVal;
            _sVaucherNumber = "";
            string sCurrency;

            if (_iCurrency == 0) // New Shekels
            {
                sCurrency = "1";
            }
            else if (_iCurrency == 1) // US
            {
                sCurrency = "2";
            }
            else if (_iCurrency == 2) // Euro
            {
                sCurrency = "3";
            }
            else
            {
                sCurrency = "0";
            }

            try
            {
                if (_eActionType == eCC_ActionType_t.CardCheck) // only validate card number - check card number is valid
                {
                    CLogger.LogErr("ZCreditPci.CardCheck: _sCardNumber:" + MaskForLog(_sCardNumber) + " _cAmount:" + _cAmount.ToString() + " sCurrency:" + sCurrency
                        + string.Format(" sPciToken:[{0}]", MaskForLog(sPciToken)) 
                        + string.Format(" _sObligoNumber:[{0}]", _sObligoNumber)
                        + string.Format(" _sAuthorizationNumber:[{0}]", _sAuthorizationNumber)
                        + string.Format(" _EzToken:[{0}]", _EzToken));

                    // http://www.z-credit.com/support-he/
                    //20150526:	For validating a new card we don’t need the pincode
                    string sIssuerCode = "";
                    string sFinancerCode = "";
                    string CardBrandCode = "";

                    ZCreditCommitFullTransactionResponse res = new GalvaRix.CreditCard.EzCreditService
                    {
                        User = this
                    }.ValidateCreditCard(
                        new RalteRia.Data.Types.ZCreditCommitFullTransactionRequest
                        {
                            TerminalNumber = _sTermNo,
                            Password = _sTermPwd,
                            CardNumber = CreditTokenSupport && !string.IsNullOrEmpty(this.sPciToken) ? sPciToken : _sCardNumber,
                            Track2 = _sCCNumber_ByMagneticReader,
                            ExpDate_MMYY = sCardExp,
                            HolderID = _sOwnerId
                        });
                    CLogger.LogErr(string.Format("ValidateCreditCard Result: {0}", res));

                    _EzToken = !CreditTokenSupport;

                    bSuccess = !res.HasError;
                    _iRetVal_Code = Convert.ToInt32(res.ReturnCode);
                    _sRetVal_Msg = res.ReturnMessage;

                    if (bSuccess)
                    {
                        _sCreditCardName = res.CardName.Trim();
                        sIssuerCode = res.CardIssuerCode;
                        sFinancerCode = res.CardFinancerCode;
                        CardBrandCode = res.CardBrandCode;

                        _sPciToken = res.Token;
                        if (!string.IsNullOrEmpty(res.CardNumber))
                        {
                            _sCardNumber = res.CardNumber;
                        }
                        if (!string.IsNullOrEmpty(res.ExpDate_MMYY))
                        {
                            sCardExp = res.ExpDate_MMYY;
                        }
                    }
                    sRetVal = iRetVal_Code.ToString();
                    if (bSuccess)
                    {
                        sRetVal = "0";
                        _iRetVal_Code = 0;
                        _sRetVal_Msg = "";
                        if (sCardExp.Length > 0)
                        {
                            CLogger.LogErr("CardCheck" + sCardExp);
                            _sExpirationMonth = sCardExp.Substring(0, 2);
                            _sExpirationYear = sCardExp.Substring(sCardExp.Length - 2);
                        }
                        else
                        {
                            CLogger.LogErr("CardCheck - Exp empty" + MaskForLog(_sCCNumber_ByMagneticReader));
                        }
                        try
                        {
                            if (sIssuerCode == "2" && _sCreditCardName == "דיינרס") //patch: Diners and AmEx use the same IssuerCode but we need to show it different
                                sIssuerCode = "3";
                        }
                        catch { }

                        try
                        {
                            _eCardCredCompany = (eCCType)Convert.ToInt32(sIssuerCode);
                            _eClearCredCompany = (eCCType)Convert.ToInt32(sFinancerCode);
                        }
                        catch (Exception e)
                        {
                            CLogger.LogErr("CCCreditCard _eCardCredCompany", e);
                        }

                    }

                }
                else
                {
                    string issuerCode = "";
                    string financerCode = "";
                    int trantype;
                    int credtype;

                    // CREDTYPE ********************

                    if (_ePaymentType == eCCPaymentType_t.Payments)
                    {
                        credtype = 8;
                    }
                    else if (_ePaymentType == eCCPaymentType_t.Credit)
                    {
                        credtype = 6;
                    }
                    else
                    {
                        credtype = 1;
                    }

                    // TRANSTYPE ********************
                    if (_eActionType == eCC_ActionType_t.CardCheck)
                    {
                        trantype = 2;
                    }
                    else if (_eActionType == eCC_ActionType_t.ctOnePayment_Isracredit)
                    {
                        trantype = 5;
                    }
                    else
                    {
                        trantype = 0;
                    }

                    // J ********************
                    if (trantype == 5) /* Isracredit */
                    {
                        _sActionType = "03"; /* to Add*/
                    }
                    else if (cAmount > 0 && _sAuthorizationNumber.Length > 0)
                    {
                        _sActionType = "02"; /* charge */
                    }
                    else if (cAmount < 0 && _sAuthorizationNumber.Length > 0)
                    {
                        _sActionType = "53"; /* to cancel */
                    }
                    else if (cAmount < 0)
                    {
                        _sActionType = "51"; /* refund */
                    }
                    else
                    {
                        _sActionType = "01"; /* debit */
                    }

                    // J ********************
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(_sCCNumber_ByMagneticReader))
                                _sCCNumber_ByMagneticReader = _sCCNumber_ByMagneticReader.Trim();
                        }
                        catch{ }
                        CLogger.LogErr("ZCreditPci.CommitFullTransaction: _sCardNumber:" + MaskForLog(_sCardNumber) + " _cAmount:" + _cAmount.ToString() + " sCurrency:" + sCurrency
                            + string.Format(" sPciToken:[{0}]", MaskForLog(sPciToken))
                            + string.Format(" _sObligoNumber:[{0}]", _sObligoNumber)
                            + string.Format(" _sAuthorizationNumber:[{0}]", _sAuthorizationNumber)
                            + string.Format(" _EzToken:[{0}]", _EzToken)
                            + string.Format(" J:[{0}]", trantype));

                        if(_EzToken && !string.IsNullOrEmpty(sPciToken))
                        {
                            ZCreditTokenDataRequest req = new ZCreditTokenDataRequest
                            {
                                Token = sPciToken
                            };
                            ZCreditTokenDataResponse res2 = new GalvaRix.CreditCard.EzCreditService().RequestTokenData(req, new TimeSpan(0, 0, 2));
                            CLogger.LogErr(string.Format("RequestTokenData Result: {0}", res2));

                            if (!Convert.ToBoolean(res2.HasError))
                            {
                                _sCardNumber = res2.CardNumber;
                                _sOwnerId = res2.HolderID;
                                sCardExp = string.IsNullOrEmpty(res2.ExpDate_MMYY) ? sCardExp : res2.ExpDate_MMYY;
                            }
                        }
                        string ausAction = null;
                        string ausRenewalCode = null;
                        string authNumber = null;

                        if (_sAuthorizationNumber.Replace("*", string.Empty) != _sObligoNumber && _eActionType == eCC_ActionType_t.ctOnePayment_CreditCard) // phone confirmation
                        {
                            authNumber = _sAuthorizationNumber;
                            CLogger.LogErr("ZCreditPci.CommitFullTransaction: this is a phone confirmation");
                        }
                        else if(!string.IsNullOrEmpty(_sAuthorizationNumber))
                        {
                            ausAction = "1";
                            ausRenewalCode = _sAuthorizationNumber;
                            CLogger.LogErr("ZCreditPci.CommitFullTransaction: this is a obligo capture");

                        }

                        ZCreditCommitFullTransactionResponse res = new GalvaRix.CreditCard.EzCreditService
                        {
                            User = this
                        }.CommitFullTransaction(
                            new RalteRia.Data.Types.ZCreditCommitFullTransactionRequest
                            {
                                TerminalNumber = _sTermNo,
                                Password = _sTermPwd,
                                Track2 = _sCCNumber_ByMagneticReader,
                                CardNumber = CreditTokenSupport && !string.IsNullOrEmpty(this.sPciToken) ? sPciToken : _sCardNumber,
                                ExpDate_MMYY = sCardExp,
                                TransactionSum = Math.Abs(_cAmount).ToString().Replace("'", ".").Replace(",", "."),
                                NumberOfPayments = (_ePaymentType == eCCPaymentType_t.Regular ? 0 : _iPayments).ToString(),
                                FirstPaymentSum = (_ePaymentType == eCCPaymentType_t.Regular ? 0 : Math.Abs(_cFirstPayment)).ToString(),
                                OtherPaymentsSum = (_ePaymentType == eCCPaymentType_t.Regular ? 0 : Math.Abs(_cOtherPayments)).ToString(),
                                TransactionType = _cAmount < 0 ? "53" : "01",
                                CurrencyType = sCurrency,
                                CreditType = credtype.ToString(),
                                J = trantype.ToString(),
                                PhoneNumber = string.Empty,
                                HolderID = _sOwnerId,
                                CVV = _sCVV,
                                IsCustomerPresent = _bIsCustomerPresent.ToString(),
                                ExtraData = _sRemark,
                                CustomerName = string.Empty,
                                CustomerAddress = string.Empty,
                                AuthNum = authNumber == null ? null : authNumber.Replace("*", string.Empty), //20180710: Allow multiple authNums
                                ObeligoAction = ausAction,
                                OriginalZCreditReferenceNumber = ausRenewalCode == null ? null : ausRenewalCode.Replace("*", string.Empty),
                                TransactionUniqueID = string.IsNullOrEmpty(_TransactionUniqueID) ? null : _TransactionUniqueID
                            },
                            sPciToken,
                            new TimeSpan(0,3,0));
                        CLogger.LogErr(string.Format("CommitFullTransaction Result: {0}", res));

                        bSuccess = !res.HasError;
                        _iRetVal_Code = Convert.ToInt32(res.ReturnCode);
                        _sRetVal_Msg = res.ReturnMessage;

                        _EzToken = !CreditTokenSupport;

                        if (bSuccess)
                        {
                            _sCreditCardName = res.CardName.Trim();
                            issuerCode = res.CardIssuerCode;
                            financerCode = res.CardFinancerCode;
                            _sVaucherNumber = res.ReferenceNumber;
                            _sPciToken = res.Token;
                            if (!string.IsNullOrEmpty(res.CardNumber))
                            {
                                _sCardNumber = res.CardNumber;
                            }
                            if (!string.IsNullOrEmpty(res.ExpDate_MMYY))
                            {
                                sCardExp = res.ExpDate_MMYY;
                            }
                            if (!string.IsNullOrEmpty(res.ReferenceNumber))
                                _sAuthorizationNumber = res.ReferenceNumber;
                        } 
                        CLogger.LogErr("ZCreditPci.CommitFullTransaction: " + _iRetVal_Code.ToString() + " credit: " + MaskForLog(_sCardNumber) + " pci token: " + MaskForLog(_sPciToken));

                        if (bSuccess)
                        {
                            try
                            {
                                if (issuerCode == "2" && _sCreditCardName == "דיינרס") //patch: Diners and AmEx use the same IssuerCode but we need to show it different
                                    issuerCode = "3";
                            }
                            catch { }

                            try
                            {
                                _eCardCredCompany = (eCCType)Convert.ToInt32(issuerCode);
                                _eClearCredCompany = (eCCType)Convert.ToInt32(financerCode);
                            }
                            catch (Exception e)
                            {
                                CLogger.LogErr("CCCreditCard _eCardCredCompany", e);
                            }
                            if (sCardExp.Length > 0)
                            {
                                string sTmpExpMonth = _sExpirationMonth; // in case of expiration parsing exception
                                string sTmpExpYear = _sExpirationYear;
                                try
                                {
                                    _sExpirationMonth = sCardExp.Substring(0, 2);
                                    _sExpirationYear = sCardExp.Substring(sCardExp.Length - 2);
                                }
                                catch
                                {
                                    _sExpirationMonth = sTmpExpMonth;
                                    _sExpirationYear = sTmpExpYear;
                                }

                            }
                        }
                    }
                    sRetVal = _iRetVal_Code.ToString();
                    if (_iRetVal_Code != 0)
                    {
                        CLogger.LogErr("EZCredit.Payment Failed: Code:" + _iRetVal_Code.ToString() + " " + _sRetVal_Msg + " MagneticReader:" + MaskForLog(_sCCNumber_ByMagneticReader)
                                        + " CardNumber:" + MaskForLog(_sCardNumber) + " ExpDate_MMYY:" + sCardExp + " sOwnerId:" + _sOwnerId);
                    }
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException ex)
            {
                CLogger.LogErr("ValidateShva Details: " + _sRemark, ex);
                CLogger.LogErr(string.Format("_MakePayment_ZCredit failed due to Task Canceled issue {0}", ex.ToString()));
                _iRetVal_Code = -99999;
                _sRetVal_Msg = ex.Message;
                sRetVal = _iRetVal_Code.ToString();
            }
            catch (Exception ex)
            {
                CLogger.LogErr("ValidateShva Details: " + _sRemark, ex);
                if (ex.InnerException is System.TimeoutException)
                {
                    CLogger.LogErr(string.Format("_MakePayment_ZCredit failed due to Timeout issue {0}", ex.ToString()));
                }
                else
                {
                    CLogger.LogErr(string.Format("_MakePayment_ZCredit failed due to other issue {0}", ex.ToString()));
                }
                
                _iRetVal_Code = -99999;
                _sRetVal_Msg = ex.Message;
                    
                sRetVal = _iRetVal_Code.ToString();
            }

            return sRetVal;

        }//end bool _MakePayment_ZCredit()

        // check number is valid for card company
        private bool bValidateCardNumber()
        {
            CLogger.LogErr(string.Format("CCreditCard:bValidateCardNumber before {0}", MaskForLog(this._sCardNumber)));

            bool retVal ;
            switch (_eCardCredCompany)
            {
                case eCCType.VisaCal: retVal = ValidCheckSum(_sCardNumber, 16); break;
                case eCCType.Dyners: retVal = ValidCheckSum(_sCardNumber, 14); break;
                case eCCType.AmericanExpress: retVal = ValidCheckSum(_sCardNumber, 15); break;
                case eCCType.IsraCard:
                    if (_sCardNumber.Length == 8 || _sCardNumber.Length == 9)
                    {
                        retVal = ValidCheckSumShortIsraCard(_sCardNumber);
                    }
                    else
                    {
                        retVal = ValidCheckSum(_sCardNumber, 16);
                    }
                    break;
                case eCCType.LeumiCard: retVal = ValidCheckSum(_sCardNumber, 16); break;
                default: retVal = ValidCheckSum(_sCardNumber, _sCardNumber.Length); break;
            }//end switch( _eCCCredCompany )

            CLogger.LogErr(string.Format("CCreditCard:bValidateCardNumber after {0}", MaskForLog(this._sCardNumber)));

            return retVal;

        }//edn bool bValidateCardNumber()

        // check ownerid is valid 
        private bool bValidateOwnerId()
        {
            // for now only israeli id is allowed
            return ValidCheckSum(_sOwnerId, 9);
        }//end bool bValidateOwnerId()

        // validate ownerid & creditcards number 
        private bool ValidCheckSum(string sNumber, int iLength)
        {
            int iCheck;
            int iRetVal = 0;
            if (sNumber.Length > 0)
            {
                if (sNumber.Length > iLength) return false; // card number is longer than allowed
                while (sNumber.Length < iLength) // not full length -> add 0's from left
                {
                    sNumber = "0" + sNumber;
                }//end while
                for (int i = iLength - 1; i >= 0; i--)
                {
                    try // if not all digits in number return false
                    {
                        iCheck = Convert.ToInt32(sNumber.Substring(i, 1));
                    }
                    catch
                    {
                        return false;
                    }
                    if ((iLength - i) % 2 > 0)
                    {
                        iRetVal = iRetVal + iCheck; // odd number - no 2 * and no redigits
                    }
                    else
                    {
                        iCheck = iCheck * 2;
                        if (iCheck > 9) // redigits
                        {
                            string sTmpCheck = iCheck.ToString();
                            iCheck = Convert.ToInt16(sTmpCheck.Substring(0, 1)) + Convert.ToInt16(sTmpCheck.Substring(1, 1));
                        }//end check
                        iRetVal = iRetVal + iCheck;
                    }
                }//end for
                return (iRetVal % 10 == 0);
            }//end sNumber.length > 0
            return false;
        }//end bool ValidCheckSum()
        // ValidateShort Isracard card number (8 - 9 digit)
        private bool ValidCheckSumShortIsraCard(string sNumber)
        {
            int iCheck;
            int iRetVal = 0;
            if (sNumber.Length > 9) return false; // card number is longer than allowed
            while (sNumber.Length < 9) // not full length -> add 0's from left
            {
                sNumber = "0" + sNumber;
            }//end while
            for (int i = 8; i >= 0; i--)
            {
                try // if not all digits in number return false
                {
                    iCheck = Convert.ToInt16(sNumber.Substring(i, 1));
                }
                catch
                {
                    return false;
                }
                iCheck = iCheck * (9 - i);
                iRetVal = iRetVal + iCheck;
            }//end for
            return (iRetVal % 11 == 0);

        }//end bool ValidCheckSumShortIsraCard()

        private static string MaskForLog(string sValue)
        {
            if (string.IsNullOrEmpty(sValue) || sValue.Length <= 4)
                return sValue;
            return "XXXX-" + sValue.Substring(sValue.Length - 4);
        }

        public string TerminalName(string TerminalId, string TerminalPass)
        {
            string name = null;
            string financerIdentification;
            string gatewayIdentification;
            int cardsDefinition = 0;
            clsZCreditWS zCreditWsService = new clsZCreditWS();
            string retValMsg;
            if (zCreditWsService.GetTerminalSettings(TerminalId, TerminalPass, out name, out financerIdentification, out gatewayIdentification, out cardsDefinition, out retValMsg))
                return name;
            else
                return null;
        }//-------------------------------

        public bool CreditTokenSupport
        {
            get { return _CreditTokenSupport; }
            set { _CreditTokenSupport = value; }
        }

        public bool EzToken
        {
            get { return _EzToken; }
            set { _EzToken = value; }
        }

        public bool NeedToken
        {
            get { return _NeedToken; }
            set { _NeedToken = value; }
        }
    }//end class CCreditCard
}//end namespace GarbeZa.MyClasses
