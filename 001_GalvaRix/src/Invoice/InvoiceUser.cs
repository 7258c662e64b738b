/*
 * Declares the members a host must supply for invoice, receipt and credit handling: order, client
 * and currency values, invoice lines read one index at a time, payment-grid cells read and written
 * as strings, and callbacks for confirmations, card clearing, printing, the cash drawer and
 * closing the dialog. The interface holds no state or code, so every value comes from the
 * implementer. A few members are set-only (Remark2, RetVal_InvoiceType, RetVal_InvoiceAmount), so
 * the caller pushes values through them and cannot read them back here.
 */
using EldeTro;
using EldeTro.Cache;
using RalteRia.Data;
using RalteRia.Data.Entity;
using RalteRia.Data.Types;
using RalteRia.Data;
using System;
using System.Collections.Generic;
using System.Data;

namespace GalvaRix.Invoice
{
    public interface InvoiceUser
    {
        //Operational Interface
        bool IsServcieOnLine { get; }
        eInvoiceType_t InvoiceType { get; }
        bool InvoiceCreadit_ShowTenderArea { get; }
        string Remark2 { set; }
        bool GuestNameValid { get; }
        List<Payment> PaymentTypes { get; }
        List<Payment> Payments { get; }
        void WaitCursor();
        void DefaultCursor();

        /// <summary>
        /// Takes the currency as an int, while the currency properties below are short, so a short
        /// value is widened when passed in.
        /// </summary>
        decimal GetExchangeRate(int Currency);
        short CountryCurrency { get; }
        int GGlobalsOrderId { get; }
        short OrderCurrency { get; }
        string OrderExchangeRate { get; }
        decimal TotalPayments { get; }
        decimal Total { get; }
        bool InvMustHaveID { get; }
        decimal InvMustHaveIDAmoint { get; }
        string ID { get; }
        short CashRegistrNo { get; }
        short InvoiceItemId { get; }
        short Lang { get; }
        bool IsOnLine { get; }
        short HPItemId_when_NoMixItems { get; }
        string HPNumber { get; }
        string InvoiceBusinessName { get; }


        //Client Form
        //Client Methods
        int ClientId { get; set; }
        BCClient FillClient { get; }
        short ClientsItemId { get; }
        string UserFullName { get; }
        string Email { get; }
        string Tel { get; }
        string Tel2 { get; }
        string Fax { get; }

        string Address { get; }
        string Address2 { get; }
        string ZipCode { get; }

        short ClientLang { get; }



        string NoVat { get; }

        string ClientUniqueId { get; }
        int InsUpdClient(EldeTro.BCClient Client);

        //Invoice Form
        short HPIndex { get; }

        eAttribution_t Attribution { get; }
        short ResItemId { get; }
        short GlobalsiResItemIdiInvoiceItemId { get; }
        short GGlobalsItemItemId { get; }
        short GGlobalsItemInvoiceItemId { get; }
        int ReservationsLineId { get; }
        List<decimal> ExchangeRates { get; }
        short CountryAdditionalCurrency { get; }
        /// <summary>
        /// Takes a slot index, a currency and its rate, while ExchangeRates above exposes the rates
        /// only as a list of decimals.
        /// </summary>
        void SetExchangeRate(int Index, short Currency, decimal ExchangeRate);
        bool LocationHeadOffice { get; }
        bool ReceiptWithDetails { get; }
        string VatIncluded { get; }
        string PriceAfterVat { get; }
        decimal TotalVat { get; }
        string Reciept { get; }
        string Reference { get; }
        string PaymentDate { get; }
        string Date { get; }
        /// <summary>
        /// Count of invoice lines. Each per-line accessor below takes a Line argument, so one line
        /// is read by passing the same index to every accessor; the valid index range is set by the
        /// implementer.
        /// </summary>
        int InvoiceLines { get; }
        bool InvoiceLineActive(int Line);
        string InvoiceLineDesc(int Line);
        short InvoiceLineQty(int Line);
        decimal InvoiceLinePrice(int Line);
        short InvoiceLineCurrency(int Line);
        decimal InvoiceLineUnitPrice(int Line);
        bool InvoiceLineExtra(int Line);
        bool InvoiceLineNoVat(int Line);
        short InvoiceLineResItemId(int Line);
        eRefType_t InvoiceLineRefType(int Line);
        short InvoiceLineRefRoomId(int Line);
        int InvoiceLineRefId(int Line);
        int InvoiceLineRefId2(int Line);
        int InvoiceLineItemInternalKey(int Line);
        eTaxBaseDocType_t InvoiceLineTaxBaseDocType(int Line);
        eTaxDealType_t InvoiceLineTaxDealType(int Line);
        /// <summary>
        /// האם קבלה שהופקה לגביה חשבונית זכות מקורית
        /// </summary>
        int InvoiceLineBaseDocId(int Line);
        void InvoiceLineAlertDesc(int Line);
        /// <summary>
        /// Payment-grid cells are addressed by line and field and carried as strings both ways. The
        /// overload below writes a cell, and PaymentLineFieldFocus moves input to one.
        /// </summary>
        string PaymentLineField(int Line, int Field);
        void PaymentLineField(int Line, int Field, string Value);
        void PaymentLineFieldFocus(int Line, int Field);
        decimal Vat { get; }
        decimal VatRooms { get; }

        /// <summary>
        /// החזר צמד שיבוץ חדר
        /// </summary>
        /// <param name="ItemId">ית בניין</param>
        /// <param name="LineId">קוד שורה</param>
        Tuple<int, short> GetRoom(short ItemId, int LineId);

        /// <summary>
        /// Exposed twice, as a decimal here and as a string on the next member.
        /// </summary>
        decimal _NikuyMasBaMakor { get; }
        string NikuyMasBaMakor { get; }
        decimal Discount { get; }
        bool IsManualInvoice { get; }

        //Reciept/Invoice/Credit Form
        /// <summary>
        /// מבנה חשבונית
        /// </summary>
        BCInvoiceBase Invoice { get; }
        bool HasPrevReciepts { get; }
        List<Reciept> Reciepts { get; }
        int InvoiceCreditBasedOn { get; }
        /// <summary>
        /// Looks up by item id and invoice internal key. ExistInvoiceTenders takes only a base
        /// invoice key and returns its tenders as a DataSet.
        /// </summary>
        int ExistInvoiceOrderId(short ItemId, int InvoiceInternalKey);
        eInvoiceType_t ExistInvoiceType { get; }
        DataSet ExistInvoiceTenders(int iBaseInvoiceInternalKey);

        bool RecieptClosingInvoices { get; }

        decimal RecieptClosingInvoicesAmount { get; }

        bool TakeInAccountPrevOpenReciepts { get; }

        DataSet InvoiceAmounts { get; }

        /// <summary>
        /// The two overloads take either a numeric message id or text. Buttons and Icon are passed
        /// as bytes, and the answer comes back as a bool.
        /// </summary>
        bool Confirm(int Msg, Byte Buttons, Byte Icon);

        bool Confirm(string Msg, Byte Buttons, Byte Icon);

        int ServiceInvoiceBasedOn { get; }


        /// <summary>
        /// The result packs four values: a flag, the CreditTrans, a string and a second flag. bGoOn
        /// and the tender line are passed in alongside the card.
        /// </summary>
        Tuple<bool, CreditTrans, String, bool> ClearCard(TenderCard DebitCard, bool bGoOn, CInvoiceTenderLine TenderLine);
        eLicenseType_t LicenseType { get; }

        void HandleSlip(string Slip);

        void SetItemAttribute(string Name, int Tender, string Attr, string Value);

        short TokenItemId { get; }
        EldeTro.eOrderLineType_t ReservationLineType { get; }
        int ReservationOrderId { get; }
        void Clearsucceeded();

        CItem Item { get; }
        bool InvoiceCreatedSuccess { get; set; }
        CItem GetItem(short ItemId);

        int Clerk { get; }

        //Retval for eznetshell
        int RetVal_InvoiceInternalKey { get; set; }
        eInvoiceType_t RetVal_InvoiceType { set; }
        decimal RetVal_InvoiceAmount { set; }



        bool InsUpdLocalTbl(string TblName, DataTable Tbl);



        bool RecieptsOnly { get; }

        void OpenDrawer();

        BCCache Cache { get; set; }



        bool PosPrinter { get; }

        /// <summary>
        /// Returns a string, unlike SetDefalutPrinter below, which takes a printer name and returns
        /// nothing.
        /// </summary>
        string SetDefaultPrinter(string AltPrn_EZCreditSlip);

        void PosPrint_CCSlip(string sXML);

        void ShowSlip(string sXML, string AltPrn_EZCreditSlip);

        void SetDefalutPrinter(string DefaultPrinter);
        bool PosPrint(ePrnSlipType_t PrnSlipType);

        BCDictionary Dictionary { get; }

        /// <summary>
        /// Besides the invoice, the caller chooses whether to print, whether this is the first
        /// print, and a wait time in milliseconds.
        /// </summary>
        void InvoicePrint(BCInvoiceBase Invoice, Boolean bPrint, Boolean bFirstPrint, int Milliseconds);

        bool IsDialog { get; }

        void Ok();
        void CloseDlg();

        void OnReplBroughtData();

        void PrintDraft(BCInvoiceBase Invoice);

        bool InsInvoiceToLocalDB(DataSet dsRetval);
    }
}
