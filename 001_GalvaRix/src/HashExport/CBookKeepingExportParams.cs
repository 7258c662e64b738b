/*
 * Loads the settings for one item's bookkeeping export from the database into public fields, and
 * maps an invoice type to a movement-type code. The constructor stores the database interface and
 * item id and builds the currency list at once. InitParams must be called before the other fields
 * are read; until then they hold only their declared defaults, and Get_MoveType would return null
 * codes. Every value comes from GetParam with the same item id. Most flags are true only when the
 * stored text is exactly "True".
 */
using System;using System.Collections.Generic;using System.Linq;using System.Text;using System.Threading.Tasks;

namespace GalvaRix.HashExport
{
    public class CBookKeepingExportParams
    {
        /// <summary>
        /// Every lookup in InitParams, and the currency list, goes through this interface with
        /// _iInvoiceItemId, so one instance describes exactly one item's export.
        /// </summary>
        EldeTro.BCDBInterface _DBInterface;
        short _iInvoiceItemId;
        public string sAccDebit1 =""; //Due in the client action
        public string sAccDebit2=""; //Due in the invoice type action
        public string sAccCredit2=""; //Income in the invoice type action

        public string sAccClient_NoNeedVat; //Client who doesnt owns vat according to the invoice global params
        public string sAccClient_MustVat; //Client who owns vat according to the invoice global params
        public string sAccVat; //Vat acc according to the invoice global params
        public string sAccIncome_MustVat;// Income for Vat to us acc according to the invoice global params
        public string sAccIncome_NoNeedVat; //Income for non Vat to us acc according to the invoice global params

        public bool bAccMain_NoVat;
        public bool bHashDos;
        public bool bReverseHeb=true;
        public bool bDosYomanZar;
        public bool bExportClientsList;

        public eClientAcc_Mode_t eClientAcc_Mode;
        public int iAddNumberToClientId;
        public string sAcc_NikuyMasBamakor="";
        public string sHash_sCompanyCode="";
        /// <summary>
        /// Stays at this default unless one of bDosYomanZar, bBosaNova, bOne or bNextERP is "True"
        /// in InitParams.
        /// </summary>
        public eBookKeeperSoftware_t eBookKeeperSoftware= eBookKeeperSoftware_t.Hahsvshevet;
        public bool bMustUseProfitCenter;
        public bool bHashOneInvLine;
        public string sEncoding = "";
        public bool bSapareateValueDate_OnCCPayments;
        public bool bRef2_iOrderId;

        public bool bRef2_sCheckNo;
        public bool bRef2_DepositNo;
        public bool bRef3_iRoomId;
        public bool bAllVatInOneLine;
        public bool bHash_KupaAccAsClientAcc;
        public bool bEshkol_MoveType_ForeachLine;
        public bool bExportBankDeposits=true;
        public bool bHashExportProfitCenter;
        public bool bHashReductionByAccs;

        public string sHashMoveType_0;
        public string sHashMoveType_1;
        public string sHashMoveType_2;
        public string sHashMoveType_3;
        public string sFileName;
        public bool bArdani;
        /// <summary>
        /// First chosen from bHashDos, then replaced by the MOVEIN_Encoding param when that is
        /// non-empty; bMOVEIN_DOsEncoding is set together with it on every path, so it is true
        /// exactly when DOS-862 was picked.
        /// </summary>
        public System.Text.Encoding MOVEIN_Encoding;
        public bool bMOVEIN_DOsEncoding;
        public System.Text.Encoding HESHIN_Encoding;
        public bool bHESHIN_DOsEncoding;
        public bool bIgnoreReciepts;
        public bool bCSV;
        public bool bMoveinX_CSV;
        public bool bMoveInY_CSV;

        public Dictionary<string, string> lstRoomsNames;
        public string sBankKupa="";
        public short iHPIndex;
        public short iCountryCurrency;
        public CCurrencyList CurrencyList;

        public bool bTreatdtValueAsdtDoc;
        public bool bdtValueByCreditCompany;
        public string sCreditCompany_PaymentFormat="";

        public CBookKeepingExportParams(EldeTro.BCDBInterface a_DBInterface, short a_iInvoiceItemId)
        {
            _DBInterface = a_DBInterface;
            this._iInvoiceItemId = a_iInvoiceItemId;
            // Unlike the other fields, the currency list is built here from the database rather
            // than in InitParams.
            CurrencyList = new CCurrencyList(_DBInterface, _iInvoiceItemId);
        }
        public void InitParams()
        {
            #region Basic Params And General Run Instructions
            sAccDebit1 = _DBInterface.GetParam(_iInvoiceItemId, "HashAcc_0");
            sAccDebit2 = _DBInterface.GetParam(_iInvoiceItemId, "HashAcc_1");
            sAccCredit2 = _DBInterface.GetParam(_iInvoiceItemId, "HashAcc_2");
            // Empty account strings become null, so callers can test for an unset account with a
            // null check; a null from GetParam also stays null.
            if (sAccDebit1 == "") { sAccDebit1 = null; }
            if (sAccDebit2 == "") { sAccDebit2 = null; }
            if (sAccCredit2 == "") { sAccCredit2 = null; }
           
            // Flags like this compare against true.ToString(), which is "True". The comparison is
            // case-sensitive, so "true", "1" or a missing param all give false.
            bHashExportProfitCenter = (_DBInterface.GetParam(_iInvoiceItemId, "bHashExportProfitCenter")) == true.ToString();

            // These reuse the HashAcc_1, HashAcc_0 and HashAcc_2 keys read above for the debit and
            // credit accounts, but keep an empty string as empty instead of turning it into null.
            sAccClient_NoNeedVat = _DBInterface.GetParam(_iInvoiceItemId, "HashAcc_1");
            sAccClient_MustVat = _DBInterface.GetParam(_iInvoiceItemId, "HashAcc_0");
            sAccVat = _DBInterface.GetParam(_iInvoiceItemId, "HashAcc_2");
            sAccIncome_MustVat = _DBInterface.GetParam(_iInvoiceItemId, "sAccIncome_MustVat");
            sAccIncome_NoNeedVat = _DBInterface.GetParam(_iInvoiceItemId, "sAccIncome_NoNeedVat");
            sAcc_NikuyMasBamakor = _DBInterface.GetParam(_iInvoiceItemId, "HashAcc_3");
            // This is the opposite of the debit accounts: a missing value becomes an empty string,
            // not null.
            if (sAcc_NikuyMasBamakor == null) { sAcc_NikuyMasBamakor = ""; }

            bMustUseProfitCenter = (_DBInterface.GetParam(_iInvoiceItemId, "bMustUseProfitCenter")) == true.ToString();

            sEncoding = _DBInterface.GetParam(_iInvoiceItemId, "MOVEIN_Encoding");
            // sEncoding keeps the raw text, with ISO-8859-8-I as its default; the Encoding object
            // actually used is worked out separately in the Movein region.
            if (sEncoding == null || sEncoding == "") { sEncoding = "ISO-8859-8-I"; }
        
            bReverseHeb = (_DBInterface.GetParam(_iInvoiceItemId, "bReverseHeb")) == true.ToString();
            bSapareateValueDate_OnCCPayments = (_DBInterface.GetParam(_iInvoiceItemId, "bSapareateValueDate_OnCCPayments")) == true.ToString();
            bRef2_sCheckNo = (_DBInterface.GetParam(_iInvoiceItemId, "bRef2_sCheckNo")) == true.ToString();
            bRef2_DepositNo = (_DBInterface.GetParam(_iInvoiceItemId, "bRef2_DepositNo")) == true.ToString();

            // Convert.ToBoolean accepts "True" or "False" in any case and turns a null string into
            // false; text it cannot parse throws, and here that falls back to true.
            try
            {
                bAccMain_NoVat = System.Convert.ToBoolean(_DBInterface.GetParam(_iInvoiceItemId, "bAccMain_NoVat"));
            }
            catch { bAccMain_NoVat = true; }

            bHashDos = (_DBInterface.GetParam(_iInvoiceItemId, "bHashDos")) == true.ToString();
            bHashReductionByAccs = (_DBInterface.GetParam(_iInvoiceItemId, "bHashReductionByAccs")) == true.ToString();
            bDosYomanZar = (_DBInterface.GetParam(_iInvoiceItemId, "bDosYomanZar")) == true.ToString();
            // bDosYomanZar turns on DOS export and selects Zoom. The later flags are checked after
            // it, so the last one set wins. For example, with bDosYomanZar and bOne both "True"
            // the software is One, while bHashDos stays true.
            if (bDosYomanZar) { bHashDos = true; }
            if (bDosYomanZar) { eBookKeeperSoftware = eBookKeeperSoftware_t.Zoom; }
            if ((_DBInterface.GetParam(_iInvoiceItemId, "bBosaNova")) == true.ToString()) { eBookKeeperSoftware = eBookKeeperSoftware_t.BosaNova; }
            if ((_DBInterface.GetParam(_iInvoiceItemId, "bOne")) == true.ToString()) { eBookKeeperSoftware = eBookKeeperSoftware_t.One; }
            if ((_DBInterface.GetParam(_iInvoiceItemId, "bNextERP")) == true.ToString()) { eBookKeeperSoftware = eBookKeeperSoftware_t.NextERP; }

            bExportClientsList = (_DBInterface.GetParam(_iInvoiceItemId, "bExportClientsList")) == true.ToString();
            bHashOneInvLine = (_DBInterface.GetParam(_iInvoiceItemId, "bHashOneInvLine")) == true.ToString();

            // Unlike bAccMain_NoVat, text that cannot be parsed falls back to false here.
            try
            {
                bArdani = System.Convert.ToBoolean(_DBInterface.GetParam(_iInvoiceItemId, "bArdani"));
            }
            catch { bArdani = false; }
            #endregion
            #region More Params
            // This replaces the value read above: a missing bReverseHeb param now means true, and
            // any stored text other than "True" means false. The flags re-read after it use the
            // same keys and comparison as before, so their results do not change.
            if (_DBInterface.GetParam(_iInvoiceItemId, "bReverseHeb") == null) { bReverseHeb = true; }
            else { bReverseHeb = (_DBInterface.GetParam(_iInvoiceItemId, "bReverseHeb")) == true.ToString(); }
            bSapareateValueDate_OnCCPayments = (_DBInterface.GetParam(_iInvoiceItemId, "bSapareateValueDate_OnCCPayments")) == true.ToString();
            bMustUseProfitCenter = (_DBInterface.GetParam(_iInvoiceItemId, "bMustUseProfitCenter")) == true.ToString();

            bRef2_iOrderId = (_DBInterface.GetParam(_iInvoiceItemId, "bRef2_iOrderId")) == true.ToString();
            bRef2_sCheckNo = (_DBInterface.GetParam(_iInvoiceItemId, "bRef2_sCheckNo")) == true.ToString();
            bRef2_DepositNo = (_DBInterface.GetParam(_iInvoiceItemId, "bRef2_DepositNo")) == true.ToString();
            bRef3_iRoomId = (_DBInterface.GetParam(_iInvoiceItemId, "bRef3_iRoomId")) == true.ToString();

            // Several fields here are read from keys that differ from their names
            // (bHash_AllVatInOneLine, bHash_Eshkol, bHash_TreatdtValueAsdtDoc). It is the stored
            // key, not the field name, that must match the database.
            bAllVatInOneLine = (_DBInterface.GetParam(_iInvoiceItemId, "bHash_AllVatInOneLine")) == true.ToString();
            bHash_KupaAccAsClientAcc = (_DBInterface.GetParam(_iInvoiceItemId, "bHash_KupaAccAsClientAcc")) == true.ToString();

            bEshkol_MoveType_ForeachLine = (_DBInterface.GetParam(_iInvoiceItemId, "bHash_Eshkol")) == true.ToString();
            
            // String settings like this one and sCreditCompany_PaymentFormat are stored as
            // returned. They can become null even though some are declared with an empty default.
            sHash_sCompanyCode = _DBInterface.GetParam(_iInvoiceItemId, "sHash_sCompanyCode");
            bIgnoreReciepts = (_DBInterface.GetParam(_iInvoiceItemId, "bIgnoreReciepts")) == true.ToString();

            bTreatdtValueAsdtDoc = (_DBInterface.GetParam(_iInvoiceItemId, "bHash_TreatdtValueAsdtDoc")) == true.ToString();
            bdtValueByCreditCompany = (_DBInterface.GetParam(_iInvoiceItemId, "bdtValueByCreditCompany")) == true.ToString();
            sCreditCompany_PaymentFormat = _DBInterface.GetParam(_iInvoiceItemId, "sCreditCompany_PaymentFormat");
            #endregion
            #region Movein Parm
            // Default encodings follow bHashDos: DOS-862 when it is true, ISO-8859-8-I otherwise.
            MOVEIN_Encoding = bHashDos ? Encoding.GetEncoding("DOS-862") : Encoding.GetEncoding("ISO-8859-8-I");
            bMOVEIN_DOsEncoding = bHashDos;
            // bCSV is set to true here in every case, and both Movein CSV flags come from one
            // param.
            bCSV = true;
            bMoveinX_CSV = bMoveInY_CSV = (_DBInterface.GetParam(_iInvoiceItemId, "bHash_Export_MoveinX_csv")) == true.ToString();
            string value = _DBInterface.GetParam(_iInvoiceItemId, "MOVEIN_Encoding");
            // A non-empty MOVEIN_Encoding param overrides the bHashDos choice. Any value other
            // than exactly "DOS-862" selects ISO-8859-8-I, so "dos-862" gives ISO-8859-8-I.
            if (value != null && value.Length > 0)
            {
                if (value == "DOS-862")
                {
                    MOVEIN_Encoding = System.Text.Encoding.GetEncoding("DOS-862");
                    bMOVEIN_DOsEncoding = true;
                }
                else
                {
                    MOVEIN_Encoding = System.Text.Encoding.GetEncoding("ISO-8859-8-I");
                    bMOVEIN_DOsEncoding = false;
                }
            }
            #endregion
            #region Heshin Params
            // Same rule as the Movein encoding, but read from HESHIN_Encoding, so the two outputs
            // can use different encodings.
            HESHIN_Encoding = bHashDos ? Encoding.GetEncoding("DOS-862") : Encoding.GetEncoding("ISO-8859-8-I");
            bHESHIN_DOsEncoding = bHashDos;
            value = _DBInterface.GetParam(_iInvoiceItemId, "HESHIN_Encoding");
            if (value != null && value.Length > 0)
            {
                if (value == "DOS-862")
                {
                    HESHIN_Encoding = System.Text.Encoding.GetEncoding("DOS-862");
                    bHESHIN_DOsEncoding = true;
                }
                else
                {
                    HESHIN_Encoding = System.Text.Encoding.GetEncoding("ISO-8859-8-I");
                    bHESHIN_DOsEncoding = false;
                }
            }
            // This replaces the field's true initializer: a missing param turns deposit export
            // off, and only "True" turns it on.
            if (_DBInterface.GetParam(_iInvoiceItemId, "bExportBankDeposits") == null) { bExportBankDeposits = false; }
            else { bExportBankDeposits = (_DBInterface.GetParam(_iInvoiceItemId, "bExportBankDeposits")) == true.ToString(); }
            sHashMoveType_0 =  _DBInterface.GetParam(_iInvoiceItemId, "HashMoveType_0");
            sHashMoveType_1 = _DBInterface.GetParam(_iInvoiceItemId, "HashMoveType_1");
            sHashMoveType_2 = _DBInterface.GetParam(_iInvoiceItemId, "HashMoveType_2");
            sHashMoveType_3 =_DBInterface.GetParam(_iInvoiceItemId, "HashMoveType_3");
            // Empty or missing move-type codes fall back to fixed defaults, so after InitParams
            // Get_MoveType never returns null.
            if (sHashMoveType_0 == null || sHashMoveType_0.Length == 0) { sHashMoveType_0 = "חל"; }   
            if (sHashMoveType_1 == null || sHashMoveType_1.Length == 0) { sHashMoveType_1 = "חלפ"; }
            if (sHashMoveType_2 == null || sHashMoveType_2.Length == 0) { sHashMoveType_2 = "חז"; }
            if (sHashMoveType_3 == null || sHashMoveType_3.Length == 0) { sHashMoveType_3 = "חזפ"; }
            #endregion
            #region Clients Params
            // The client-id offset is read only when the client list is exported. Text that fails
            // to convert leaves the previous value, which is zero on a new instance.
            if (bExportClientsList)
            {
                try
                {
                    iAddNumberToClientId = Convert.ToInt32(_DBInterface.GetParam(_iInvoiceItemId, "HashExp_iClientId_Add"));
                }
                catch { }
            }

            // Exporting the client list gives every client its own account. Otherwise
            // bOpenAccForCompanies, which counts as false when it cannot be parsed, selects
            // Mix_OnlyMarkedGetsAccount, and without it AllInOneAccount is used.
            if (bExportClientsList)
            {
                eClientAcc_Mode = eClientAcc_Mode_t.EachClientGetsAccount;
            }
            else
            {
                bool bOpenAccForCompanies = false;
                try
                {
                    bOpenAccForCompanies = System.Convert.ToBoolean(_DBInterface.GetParam(_iInvoiceItemId, "bOpenAccForCompanies"));
                }
                catch { }
                if (bOpenAccForCompanies)
                {
                    eClientAcc_Mode = eClientAcc_Mode_t.Mix_OnlyMarkedGetsAccount;
                }
                else
                {
                    eClientAcc_Mode = eClientAcc_Mode_t.AllInOneAccount;
                }
            }
            #endregion
            #region Cash Params
            // Each read has its own guard, so a bad or overflowing iHPIndex (for example 70000 for
            // a short) does not stop iCountryCurrency or sBankKupa from loading. A failed
            // conversion leaves that field unchanged.
            try
            {
                iHPIndex = Convert.ToInt16( _DBInterface.GetParam(_iInvoiceItemId, "iHPIndex"));
            }
            catch { }
            try
            {
                iCountryCurrency = Convert.ToInt16(_DBInterface.GetParam(_iInvoiceItemId, "iCountryCurrency"));
            }
            catch { }
            try
            {
                sBankKupa = _DBInterface.GetParam(_iInvoiceItemId, "BankAcc_0_0");
            }
            catch { }
            #endregion
        }
        /// <summary>
        /// Income and Rafam use code 0, or code 1 for a client without VAT. CuponAndInvoice uses
        /// code 2, or code 3 for a client without VAT. Any other invoice type returns an empty
        /// string.
        /// </summary>
        public string Get_MoveType(EldeTro.eInvoiceType_t eInvoiceType, bool bClientNoNeedVat)
        {
            string sMoveType="";
            switch (eInvoiceType)
            {
                case EldeTro.eInvoiceType_t.Income:
                case EldeTro.eInvoiceType_t.Rafam:
                    if (bClientNoNeedVat == false)
                    {
                        sMoveType = sHashMoveType_0;
                    }
                    else
                    {
                        sMoveType = sHashMoveType_1;
                    }
                    break;
                case EldeTro.eInvoiceType_t.CuponAndInvoice:
                    {
                        if (bClientNoNeedVat == false)
                        {
                            sMoveType = sHashMoveType_2;
                        }
                        else
                        {
                            sMoveType = sHashMoveType_3;
                        }
                    }
                    break;
            }
            return sMoveType;
        }

    }
}
