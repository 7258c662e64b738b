/*
 * Carries the answer to an invoice-form load. The response holds its own fields plus a
 * CFrmInvoice_Gui in Gui, and that in turn holds a CFrmInvoice_Balance with two
 * CFrmInvoice_BalanceLine objects. Gui, Balance, Res and Room are created with their owners, so
 * that chain is never null on a new object. Every list stays null until it is filled.
 */
using System.Collections.Generic;
using RalteRia.Data.Types;

namespace RalteRia.Data.Entity
{
    /// <summary>
    /// The loaded invoice: its lines and what the form shows. While HandShakeResponse holds
    /// questions, nothing is loaded and the form must ask them first.
    /// </summary>
    public class CFrmInvoiceResponse
    {
        public int iErr;
        public string sErr;
        /// <summary>
        /// This value goes back in the next request's Session_ish.
        /// </summary>
        public string Session_ish;
        /// <summary>
        /// Each question is answered by a CHandShakeAnswerLine with the same sKey, sent in the next
        /// request's HandShakeAnswers.
        /// </summary>
        public List<CHandShakeQuestionsLine> HandShakeResponse;
        public List<CInvoiceLines_Plus> Lines;
        public CFrmInvoice_Gui Gui = new CFrmInvoice_Gui();
        public int iClientId;
        public int iOrderId;
        public int iResertavionsLineId;
        public short iAttribution;
        public short iHPIndex;
        public decimal cOpeningCredits;
        public string sRemark;
    }

    /// <summary>
    /// Drop-down options come as MyKeyValue lists. Most are paired with an iDefault_ field, and
    /// some with a b..._Enable flag.
    /// </summary>
    public class CFrmInvoice_Gui
    {
        public string sDisplayMessage;
        public List<MyKeyValue> ddlInvoiceType;
        public int iDefault_ddlInvoiceType;
        public List<MyKeyValue> ddlVatIncluded;
        public int iDefault_ddlVatIncluded;
        public bool bddlVatIncluded_Enable;
        public List<MyKeyValue> ddlCachRegNo;
        public short iDefault_ddlCachRegNo;
        public bool bddlCachRegNo_Enable;
        public List<MyKeyValue> ddlBarcodes;
        public List<MyKeyValue> ddlLinesCurrency;
        /// <summary>
        /// These lists hold string values, so the rates and currency names travel as text.
        /// </summary>
        public List<MyKeyValue> ExchangeRates;
        public List<MyKeyValue> CurrencySigns;
        public List<MyKeyValue> CurrencyNames;
        public bool bAllowAddLines;
        public bool bDisplayBalance;
        public bool b100Vat;
        public string sBussinessName;
        public string sHPNumber;
        public short iCountryCurrency;
        public short iLineDiscountType;
        public decimal cVat;
        public decimal cNikuyMasBaMakor;
        public CFrmInvoice_Balance Balance = new CFrmInvoice_Balance();
        public List<CFrmInvoice_PrevReciept> PrevReciepts;
    }

    /// <summary>
    /// Balance of the whole reservation, and of the room when a single room is loaded.
    /// </summary>
    public class CFrmInvoice_Balance
    {
        public short iResCurrency;
        public short iCountryCurrency;
        public bool bDisplayRoomBalance;
        /// <summary>
        /// Room exists even when bDisplayRoomBalance is false, so it can be read without a null
        /// check.
        /// </summary>
        public CFrmInvoice_BalanceLine Res = new CFrmInvoice_BalanceLine();
        public CFrmInvoice_BalanceLine Room = new CFrmInvoice_BalanceLine();
    }

    public class CFrmInvoice_BalanceLine
    {
        public decimal cRes_ResCurrency;
        public decimal cPaid_ResCurrency;
        public decimal cPaid_CountryCurrency;
        public decimal cBalance_ResCurrency;
        public decimal cMidaliaCommission;
    }
}
