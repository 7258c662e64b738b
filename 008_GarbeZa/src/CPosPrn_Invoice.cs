/*
 * Prints one invoice, receipt or related document to a POS receipt printer, taking its data either
 * from DataSets or from a CInvoice object. The DataSets come either as one combined set, whose
 * tables 0, 1 and 2 are read as header, lines and tenders, or as three separate sets. Both
 * constructors only store their arguments, and DoPrint does all the work. DoPrint claims the
 * printer, reads the header values, and prints the business header, the info rows, the title, the
 * client, the item lines, the totals, the tenders, the remark and the bottom line. It then feeds
 * and cuts the paper, and its finally block releases the printer. When the printer reports it is
 * not initialised, most text passes through CStr.ReverseHeb, and Hebrew lines are also left
 * aligned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EZMisc;
using EldeTro;
using EZdb;

namespace GarbeZa
{
    public class CPosPrn_Invoice
    {
        /// <summary>
        /// Supplies iInvoiceItemId, which is used as the business item for header parameters, and
        /// iParentItemId, which is the scope for the client and service worker cache lookups.
        /// </summary>
        EldeTro.CItem Item;
        EldeTro.eLang_t eLang;
        /// <summary>
        /// Combined DataSet. When it is non-null, it is read in place of the three separate sets
        /// below: table 0 as the header, table 1 as the lines and table 2 as the tenders.
        /// </summary>
        System.Data.DataSet a_ds;
        System.Data.DataSet dsInvoiceHeader;
        System.Data.DataSet dsInvoiceLines;
        System.Data.DataSet dsInvoiceTender;
        /// <summary>
        /// Object source. It is read only when no header table is available, and it is cast to
        /// GalvaRix.BBCInvoice for the fixed details, HP index, lines and tenders.
        /// </summary>
        CInvoice _Inv;
        /// <summary>
        /// Zero marks a draft: the title becomes "draft check", the clerk is the current user and
        /// no copy or original line prints. In the DataSet path, a zero here is replaced by the key
        /// in the header row.
        /// </summary>
        int iInvoiceInternalKey;

        EZMisc.CInfoToken _Token;
        EZdb.CMdb _mdb2;
        EldeTro.CDictionary _Dictionary;
        /// <summary>
        /// Phone printed on the "tel" line. DoPrint overwrites it from the header row only when the
        /// separate header DataSet is used.
        /// </summary>
        String sTel1 = "";
        bool bExchangeRates;

        string sInvoiceBusinessName = "";
        string sInvoiceSelfAddress = "";
        string sHPNumber = "";

        string sClerkName = "";
        string sPosPrinter;
        int iCharacterSet = 0;
        /// <summary>
        /// DoPrint overwrites this through the out parameter of CPosPrnProcs.GetPosPrinter, so the
        /// value passed to the constructor does not reach the printing code.
        /// </summary>
        bool bSimulator;
        /// <summary>
        /// When false, the item table, discount block, VAT and total lines are skipped, but the
        /// tender section, remark, room charge fields and bottom line still print.
        /// </summary>
        bool bShowLines = true;
        string sBottomLine = "";
        /// <summary>
        /// When true, every CLogger call in DoPrint is skipped, including error and timing logs.
        /// </summary>
        bool _bOnDifferentThread;

        /// <summary>
        /// DataSet constructor. It leaves _Inv null, so DoPrint must find a header table in a_a_ds
        /// or a_dsInvoiceHeader. Without one, the BBCInvoice casts on _Inv throw, and the outer
        /// catch in DoPrint ends the receipt.
        /// </summary>
        public CPosPrn_Invoice(bool a_bOnDifferentThread, EZMisc.CInfoToken a_Token, EZdb.CMdb a_mdb, EldeTro.CDictionary a_Dictionary, EldeTro.CItem a_Item, EldeTro.eLang_t a_eLang, DataSet a_a_ds, DataSet a_dsInvoiceHeader, DataSet a_dsInvoiceLines, DataSet a_dsInvoiceTender,
            int a_iInvoiceInternalKey,
            string a_sPosPrinter,
            int a_iCharacterSet,
            bool a_bSimulator,
            string a_sTel1, bool a_bExchangeRates, string a_sInvoiceBusinessName, string a_sInvoiceSelfAddress, string a_sHPNumber, string a_sClerkName, bool a_bShowLines, string a_sBottomLine)
        {
            _bOnDifferentThread = a_bOnDifferentThread;
            _Token = a_Token;
            _mdb2 = a_mdb;
            _Dictionary = a_Dictionary;
            this.Item = a_Item;
            this.eLang = a_eLang;
            this.a_ds = a_a_ds;
            this.dsInvoiceHeader = a_dsInvoiceHeader;
            this.dsInvoiceLines = a_dsInvoiceLines;
            this.dsInvoiceTender = a_dsInvoiceTender;
            this.iInvoiceInternalKey = a_iInvoiceInternalKey;
            this.sPosPrinter = a_sPosPrinter;
            this.iCharacterSet = a_iCharacterSet;
            this.bSimulator = a_bSimulator;
            this.sTel1 = a_sTel1;
            this.bExchangeRates = a_bExchangeRates;
            this.sInvoiceBusinessName = a_sInvoiceBusinessName;
            this.sInvoiceSelfAddress = a_sInvoiceSelfAddress;
            this.sHPNumber = a_sHPNumber;
            this.sClerkName = a_sClerkName;
            this.bShowLines = a_bShowLines;
            this.sBottomLine = a_sBottomLine;
        }
        /// <summary>
        /// Object constructor. It sets all DataSets to null, so DoPrint takes header values, lines
        /// and tenders from a_Inv, which must be a GalvaRix.BBCInvoice for the casts in DoPrint to
        /// succeed.
        /// </summary>
        public CPosPrn_Invoice(bool a_bOnDifferentThread, EZMisc.CInfoToken a_Token, EZdb.CMdb a_mdb, EldeTro.CDictionary a_Dictionary, EldeTro.CItem a_Item, EldeTro.eLang_t a_eLang,
            int a_iInvoiceInternalKey,
            string a_sPosPrinter,
            int a_iCharacterSet,
            bool a_bSimulator,
            string a_sTel1, bool a_bExchangeRates, string a_sInvoiceBusinessName, string a_sInvoiceSelfAddress, string a_sHPNumber, string a_sClerkName, bool a_bShowLines, string a_sBottomLine, CInvoice a_Inv)
        {
            this._Inv = a_Inv;
            _bOnDifferentThread = a_bOnDifferentThread;
            _Token = a_Token;
            _mdb2 = a_mdb;
            _Dictionary = a_Dictionary;
            this.Item = a_Item;
            this.eLang = a_eLang;
            this.a_ds = null;
            this.dsInvoiceHeader = null;
            this.dsInvoiceLines = null;
            this.dsInvoiceTender = null;
            this.iInvoiceInternalKey = a_iInvoiceInternalKey;
            this.sPosPrinter = a_sPosPrinter;
            this.iCharacterSet = a_iCharacterSet;
            this.bSimulator = a_bSimulator;
            this.sTel1 = a_sTel1;
            this.bExchangeRates = a_bExchangeRates;
            this.sInvoiceBusinessName = a_sInvoiceBusinessName;
            this.sInvoiceSelfAddress = a_sInvoiceSelfAddress;
            this.sHPNumber = a_sHPNumber;
            this.sClerkName = a_sClerkName;
            this.bShowLines = a_bShowLines;
            this.sBottomLine = a_sBottomLine;
        }


        /// <summary>
        /// Builds and prints the whole receipt in one pass. It is synchronous and blocks until the
        /// cut and release finish. Exceptions from CPosPrnProcs.GetPosPrinter reach the caller,
        /// because that call sits outside the try. Any exception after that point stops the
        /// remaining output and is logged unless _bOnDifferentThread is set. In every case where a
        /// printer object was returned, the printer is released.
        /// </summary>
        public void DoPrint()
        {
            // The initial true is overwritten by the out parameter below. After that it means
            // whether the printer reports itself initialised, which decides text reversal and
            // alignment.
            bool bInitalized = true;
            short iHotel = Item.iInvoiceItemId;
            int iLeftOffset = _Token.PrintSettings.iLeftOffset;

            // Sets both bSimulator and bInitalized from the printer setup. A null printer makes
            // the Claim below throw inside the try, and the finally block then skips Release.
            EZMisc.BCMyPosPrinter _PosPrinter = CPosPrnProcs.GetPosPrinter(_Token, this._mdb2, out bSimulator, out bInitalized);
            try
            {
                DateTime dd = DateTime.Now;

                _PosPrinter.Claim(sPosPrinter, iCharacterSet, iLeftOffset);

                // The timer restarts after Claim, so the SpeedCheck log measures only the printing
                // steps, not the time spent claiming the printer.
                dd = DateTime.Now;

                DataTable tbl = null;
                // Header source: table 0 of the combined set, else table 0 of the separate header
                // set, else null. Null means the header values come from _Inv.
                if (a_ds == null)
                {
                    if (dsInvoiceHeader != null)
                    {
                        tbl = this.dsInvoiceHeader.Tables[0];
                    }
                }
                else
                {
                    tbl = a_ds.Tables[0];
                }



                int iHPIndex;
                try
                {
                    // An empty header table throws at Rows[0] and is caught here, giving 0. The
                    // row count check below then stops the print, before anything has been
                    // printed.
                    iHPIndex = tbl != null ? Convert.ToInt16(tbl.Rows[0]["iHPIndex"]) : ((GalvaRix.BBCInvoice)_Inv).iHPIndex;
                }
                catch
                {
                    iHPIndex = 0;
                }

                EldeTro.CInvFixedDetails ifd = null;
                // An empty header table ends DoPrint at this point. The finally block still
                // releases the claimed printer, and only the error is logged.
                if (tbl != null && tbl.Rows.Count == 0)
                {
                    if (!_bOnDifferentThread)
                    {
                        CLogger.LogErr("PosPrinterPrint.tbl.Rows.Count == 0");
                    }
                    return;
                }
                // In the DataSet path, fixed details exist only when the sInvFixedDetails column
                // is non-empty. In the object path they are always parsed from the BBCInvoice
                // string. That means ifd is non-null there unless FromString throws.
                if (tbl != null)
                {
                    if (tbl.Rows[0]["sInvFixedDetails"].ToString().Length > 0)
                    {
                        ifd = new CInvFixedDetails();
                        ifd.FromString(tbl.Rows[0]["sInvFixedDetails"].ToString());
                    }
                }
                else
                {
                    ifd = new CInvFixedDetails();
                    ifd.FromString(((GalvaRix.BBCInvoice)_Inv).sInvFixedDetails);
                }

                try
                {
                    // With the combined set, the phone keeps the constructor value. With a
                    // separate header set, the sTel1 column replaces it, and a missing column
                    // leaves the constructor value.
                    if (a_ds == null && tbl != null)
                    {
                        sTel1 = tbl.Rows[0]["sTel1"].ToString().Trim();
                    }

                }
                catch
                {
                }

                EldeTro.eInvoiceType_t eInvoiceType;
                try
                {
                    // A missing or unconvertible iInvoiceType falls back to a plain Invoice, which
                    // selects the "Invoice" title and the "total" wording further down.
                    eInvoiceType = tbl != null ? (eInvoiceType_t)Convert.ToInt32(tbl.Rows[0]["iInvoiceType"]) : _Inv.InvoiceType;
                }
                catch
                {
                    eInvoiceType = EldeTro.eInvoiceType_t.Invoice;
                }

                decimal cAmount;
                int iInvoiceId;
                decimal cVatPrice;
                decimal cPriceBeforeVat;
                decimal cVat;
                decimal cAdvance, cTotal;
                DateTime dtCreated, dtPayment, dtValue;
                String sRemark;
                bool bPrint;
                decimal cDiscount, cPriceBeforeDiscount = 0, cTotalDiscount = 0;
                Int16 iCurrency;
                Int16 iTenderCurrency;
                decimal cExchangeRate, cNikuyMasBaMakor;
                String sCurrencySymbol = "";

                int iCashRegistrNo = 0;

                int iClientId = 0;
                if (tbl != null)
                {
                    DataRow dr = tbl.Rows[0];

                    // A zero key from the constructor is filled from the row. A receipt built from
                    // DataSets is therefore a draft only when the stored key itself is 0.
                    if (iInvoiceInternalKey == 0)
                    {
                        iInvoiceInternalKey = System.Convert.ToInt32(dr["iInvoiceInternalKey"]);
                    }


                    // These columns are read without a guard, so a missing column or a DBNull
                    // value throws, and the outer catch ends the receipt before the header prints.
                    cAmount = System.Convert.ToDecimal(dr["cAmount"]);
                    iInvoiceId = System.Convert.ToInt32(dr["iInvoiceId"]);
                    cVatPrice = System.Convert.ToDecimal(dr["cVatPrice"]);
                    cVat = System.Convert.ToDecimal(dr["cVat"]);
                    cPriceBeforeVat = System.Convert.ToDecimal(dr["cPriceBeforeVat"]);
                    cAdvance = System.Convert.ToDecimal(dr["cAdvance"]);
                    cTotal = System.Convert.ToDecimal(dr["cTotal"]);
                    dtCreated = System.Convert.ToDateTime(dr["dtCreated"]);
                    sRemark = dr["sRemark"].ToString();
                    bPrint = System.Convert.ToBoolean(dr["bPrint"]);
                    cDiscount = System.Convert.ToDecimal(dr["cDiscount"]);
                    try
                    {
                        // If either discount column is missing, both values become 0, even when
                        // the first was read successfully. The discount block then prints zero
                        // amounts.
                        cPriceBeforeDiscount = System.Convert.ToDecimal(dr["cPriceBeforeDiscount"]);
                        cTotalDiscount = System.Convert.ToDecimal(dr["cTotalDiscount"]);
                    }
                    catch
                    {
                        cTotalDiscount = cPriceBeforeDiscount = 0;
                    }
                    iCurrency = Convert.ToInt16(dr["iCurrency"]);
                    iTenderCurrency = Convert.ToInt16(dr["iTenderCurrency"]);
                    cExchangeRate = Convert.ToDecimal(dr["cExchangeRate"]);
                    cNikuyMasBaMakor = Convert.ToDecimal(dr["cNikuyMasBaMakor"]);
                    dtPayment = Convert.ToDateTime(dr["dtPayment"]);
                    dtValue = Convert.ToDateTime(dr["dtValue"]);
                    try
                    {
                        sCurrencySymbol = dr["sCurrencySymbol"].ToString();
                    }
                    catch
                    {
                        sCurrencySymbol = "";
                    }
                    // An empty or missing sCurrencySymbol column falls back to the token's symbol
                    // for the invoice currency.
                    if (string.IsNullOrEmpty(sCurrencySymbol))
                    {
                        sCurrencySymbol = _Token.GetCurrencySymbol(iCurrency);
                    }
                    try
                    {
                        // A missing cash register column leaves iCashRegistrNo at 0, and the cash
                        // register line is then not printed.
                        iCashRegistrNo = Convert.ToInt32(dr["iCashRegistrNo"]);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    cAmount = this._Inv.cAmount;
                    iInvoiceId = this._Inv.iInvoiceId;
                    // In the object path the VAT amount and the rate both start from _Inv.cVat.
                    // The loop below then replaces the rate with the last line's positive cVat.
                    // For example, lines with 0, 17 and 18 give a printed rate of 18.
                    cVatPrice = this._Inv.cVat;
                    cVat = this._Inv.cVat;
                    try
                    {
                        foreach (GalvaRix.Invoice.CInvoiceLine iLine in this._Inv.lstInvoiceLines)
                        {
                            if (iLine.cVat > 0)
                            {
                                cVat = iLine.cVat;
                            }
                        }
                    }
                    catch { }
                    // The net amount is derived rather than stored. For example, cAmount 117 and
                    // cVatPrice 17 give 100 before VAT.
                    cPriceBeforeVat = cAmount - cVatPrice;
                    cAdvance = this._Inv.cAdvance;
                    cTotal = this._Inv.cAmount;
                    dtCreated = this._Inv.dtCreated;
                    sRemark = this._Inv.sRemark;
                    // Object-path receipts always print the "original" marker, because bPrint is
                    // fixed to false here.
                    bPrint = false;
                    cDiscount = this._Inv.cDiscount;
                    iCurrency = this._Inv.iCurrency;
                    iTenderCurrency = this._Inv.iTenderCurrency;
                    cExchangeRate = this._Inv.cExchangeRate;
                    cNikuyMasBaMakor = this._Inv.cNikuyMasBaMakor;
                    dtPayment = this._Inv.dtPayment;
                    dtValue = this._Inv.dtValue;
                    sCurrencySymbol = _Token.GetCurrencySymbol(iCurrency);
                    // In this path ifd is non-null, so the client id taken here is replaced by
                    // ifd.iClientId before the client line is built.
                    iClientId = _Inv.iClientId;
                    iCashRegistrNo = this._Inv.iCashRegistrNo;
                }
                // Currency 0 gets a fixed symbol: the Hebrew text for Hebrew output and "ILS" for
                // other languages. This replaces whatever symbol was read or looked up.
                if (iCurrency == 0)
                {
                    sCurrencySymbol = eLang == eLang_t.Heb ? "שח" : "ILS";
                }

                int iCountryCurrency = _Token.iCountryCurrency;

                decimal amountLocal = 0;
                string sInvCurrencySymbol = _Token.GetCurrencySymbol(iCurrency);

                // "?" remains only if the lookup throws and the country currency is not 0. Country
                // currency 0 always gets the same fixed Hebrew text or "ILS".
                string toCurrencySymbol = "?";
                try
                {
                    toCurrencySymbol = _Token.GetCurrencySymbol(_Token.iCountryCurrency);
                }
                catch
                {
                }
                if (_Token.iCountryCurrency == 0)
                {
                    toCurrencySymbol = eLang == eLang_t.Heb ? "שח" : "ILS";
                }

                bool bIncludeLocalAmount = false;

                // Converts the total out of the invoice currency by dividing by the stored rate.
                // For example, cTotal 370 with cExchangeRate 3.7 gives amountLocal 100. A zero
                // rate throws here, and the outer catch then ends the receipt.
                if (iCurrency != _Token.iCountryCurrency)
                {
                    sInvCurrencySymbol = _Token.lstCurrencyInfo.GetCurrencyInfo(iCurrency).sCurrencySymbol;
                    amountLocal = cTotal / cExchangeRate;
                }
                Int32 numChars;

                // 32 columns is the fallback when the printer cannot report its receipt line
                // width. The width sizes every CPosPrintLine and every dashed separator.
                numChars = 32;
                try
                {
                    numChars = _PosPrinter.iRecLineChars();
                }
                catch
                {
                }
                _PosPrinter.PrintLine_Simple("\n\n\n");
                string clientName = "";
                // Fixed details, when present, take priority for both client id and name.
                // Otherwise the name is looked up in the client cache by the header's iClientId,
                // and any lookup failure leaves the name empty.
                if (ifd != null)
                {
                    iClientId = ifd.iClientId;
                    clientName = ifd.sFullName;
                }
                else
                {
                    try
                    {
                        if (iClientId == 0 && tbl != null)
                        {
                            iClientId = Convert.ToInt32(tbl.Rows[0]["iClientId"]);
                        }
                        if (iClientId > 0)
                        {

                            clientName = this._Token.Cache.Clients.Get(this.Item.iParentItemId, iClientId).sFullName;
                        }
                    }
                    catch
                    {
                    }
                }

                // A client id of 0 with no name prints the translated "WalkInCustomer" text. A
                // non-zero id whose lookup failed prints an empty name instead.
                if (iClientId == 0)
                {
                    if (clientName == null || clientName.Length == 0)
                    {
                        clientName = this._Token.Dictionary.Translate("WalkInCustomer");
                    }
                }


                // This local hides the field of the same name. The parameter is read for
                // ifd.iHPItemId when that is positive, otherwise for the invoice item. The key
                // gets the HP index as a suffix: index 2 reads "InvoiceSelfAddress2", and index 0
                // reads "InvoiceSelfAddress".
                string sInvoiceSelfAddress = _mdb2.GetParam(ifd != null && ifd.iHPItemId > 0 ? ifd.iHPItemId : iHotel
                    , "InvoiceSelfAddress" + (iHPIndex > 0 ? iHPIndex.ToString() : ""));
                if (sInvoiceSelfAddress == null) sInvoiceSelfAddress = "";

                // The business header takes the HP number and business name from ifd when present.
                // Without ifd, it takes the constructor HP number and an empty business name.
                CPosPrnProcs.Print_InvoiceBusinessHeader(_PosPrinter, _Token, iHotel,
                    this._mdb2, Convert.ToInt16(iHPIndex), bInitalized, eLang,
                    (ifd == null ? sHPNumber : ifd.sHPNumber),
                    (ifd == null ? "" : ifd.sInvoiceBusinessName),
                    sInvoiceSelfAddress);

                // One line object is reused for the phone, date, cash register, clerk and waiter
                // rows. Each branch resets eLineType and the text fields it needs before PrintLine
                // is called.
                CPosPrintLine pL = new CPosPrintLine(numChars);
                pL.eAlign = (eLang == eLang_t.Heb && bInitalized == false ? EZMisc.eAlign_t.Left : EZMisc.eAlign_t.Right);
                // POSPrn printers get a single "label: value" text row. Other printers get an
                // ItemsListHeader row with the label in sDesc and the value in sDesc2, so the
                // printer lays out the two columns.
                if (_Token.PrintSettings.ePosPrinter == ePosPrinter_t.POSPrn)
                {
                    pL.eLineType = eLineType_t.Reg;
                    pL.sDesc = _Dictionary.Translate("tel", eLang) + ": " + sTel1;
                }
                else
                {
                    pL.eLineType = eLineType_t.ItemsListHeader;
                    String s = (bInitalized ? _Dictionary.Translate("tel", eLang) : CStr.ReverseHeb(_Dictionary.Translate("tel", eLang)));
                    pL.sDesc = s;
                    pL.sDesc2 = sTel1;
                }
                _PosPrinter.PrintLine(pL);

                if (_Token.PrintSettings.ePosPrinter == ePosPrinter_t.POSPrn)
                {
                    pL.eLineType = eLineType_t.Reg;
                    // The date and time use the current culture's short formats, so the printed
                    // layout follows the machine's regional settings.
                    pL.sDesc = _Dictionary.Translate("date", eLang) + ": " + dtCreated.ToShortDateString() + " " + dtCreated.ToShortTimeString();
                }
                else
                {
                    pL.eLineType = eLineType_t.ItemsListHeader;
                    String s = _Dictionary.Translate("date", eLang);
                    s = (bInitalized ? s : CStr.ReverseHeb(s));
                    pL.sDesc = s;
                    pL.sDesc2 = dtCreated.ToShortDateString() + " " + dtCreated.ToShortTimeString();
                }
                _PosPrinter.PrintLine(pL);


                if (iCashRegistrNo > 0)
                {
                    string cashRegLbl = _Dictionary.Translate("cashregister", eLang) + " " + _Dictionary.Translate("No.", eLang);
                    if (_Token.PrintSettings.ePosPrinter == ePosPrinter_t.POSPrn)
                    {
                        pL.eLineType = eLineType_t.Reg;
                        pL.sDesc = cashRegLbl + ": " + iCashRegistrNo.ToString();
                    }
                    else
                    {
                        pL.eLineType = eLineType_t.ItemsListHeader;
                        cashRegLbl = (bInitalized ? cashRegLbl : CStr.ReverseHeb(cashRegLbl));
                        pL.sDesc = cashRegLbl;
                        pL.sDesc2 = iCashRegistrNo.ToString();
                    }
                    _PosPrinter.PrintLine(pL);
                }


                Int16 iClerk = 0;

                string sClerkName = "";
                // Drafts show the logged-in user as clerk. In the object path tbl is null here, so
                // reading the row throws and is caught, leaving iClerk 0 and printing the
                // translated "admin".
                if (iInvoiceInternalKey == 0)
                {
                    iClerk = (Int16)_Token.iCurrUserId;
                }
                else
                {
                    try
                    {
                        iClerk = Convert.ToInt16(tbl.Rows[0]["iClerkId"]);
                    }
                    catch
                    {
                    }
                }
                if (iClerk > 0)
                {
                    // This local hides the field. The constructor clerk name is used only when the
                    // cached worker has a null sName.
                    sClerkName = this._Token.Cache.ServiceWorkers.Get(this.Item.iParentItemId, iClerk).sName ?? this.sClerkName;
                }
                else
                {
                    sClerkName = _Dictionary.Translate("admin", eLang);
                }

                pL.eLineType = eLineType_t.ItemsListHeader;
                string sClerkLbl = _Dictionary.Translate("Clerk", eLang);
                sClerkLbl = (bInitalized ? sClerkLbl : CStr.ReverseHeb(sClerkLbl));
                if (_Token.PrintSettings.ePosPrinter == ePosPrinter_t.POSPrn)
                {
                    pL.eLineType = eLineType_t.Reg;
                    pL.sDesc = sClerkLbl + ": " + sClerkName;

                }
                else
                {
                    pL.eLineType = eLineType_t.ItemsListHeader;
                    pL.sDesc = sClerkLbl;
                    string s3 = sClerkName;
                    s3 = (bInitalized ? s3 : CStr.ReverseHeb(s3));
                    pL.sDesc2 = s3;
                }
                _PosPrinter.PrintLine(pL);

                // Waiter and diner rows appear only on Delivery documents whose fixed details
                // record at least one diner.
                if (eInvoiceType == EldeTro.eInvoiceType_t.Delivery && ifd != null && ifd.iDiners > 0)
                {
                    pL.eLineType = eLineType_t.ItemsListHeader;
                    string s2 = _Dictionary.Translate("Waiter", eLang);
                    s2 = (bInitalized ? s2 : CStr.ReverseHeb(s2));
                    if (_Token.PrintSettings.ePosPrinter == ePosPrinter_t.POSPrn)
                    {
                        pL.eLineType = eLineType_t.Reg;
                        pL.sDesc = s2 + ": " + ifd.sWaiterName;
                    }
                    else
                    {
                        pL.eLineType = eLineType_t.ItemsListHeader;
                        pL.sDesc = s2;
                        string s3 = ifd.sWaiterName;
                        s3 = (bInitalized ? s3 : CStr.ReverseHeb(s3));
                        pL.sDesc2 = s3;
                    }

                    _PosPrinter.PrintLine(pL);

                    string s = _Dictionary.Translate("Diners", eLang);
                    s = (bInitalized ? s : CStr.ReverseHeb(s));
                    if (_Token.PrintSettings.ePosPrinter == ePosPrinter_t.POSPrn)
                    {
                        pL.eLineType = eLineType_t.Reg;
                        pL.sDesc = s + ": " + ifd.iDiners;
                    }
                    else
                    {
                        pL.eLineType = eLineType_t.ItemsListHeader;
                        pL.sDesc = s;
                        pL.sDesc = s;
                        pL.sDesc2 = ifd.iDiners.ToString();
                    }
                    _PosPrinter.PrintLine(pL);
                }

                _PosPrinter.FeedLines(1);

                pL = new CPosPrintLine(numChars);
                pL.eAlign = eAlign_t.Center;
                pL.bBold = true;

                string sType = "";
                // Types not listed here leave sType empty. A saved one then prints a title such as
                // ": 123", holding only the invoice number.
                switch (eInvoiceType)
                {
                    case EldeTro.eInvoiceType_t.Invoice:
                        sType = _Dictionary.Translate("Invoice", eLang);
                        break;
                    case EldeTro.eInvoiceType_t.Reciept:
                        sType = _Dictionary.Translate("Receipt", eLang);
                        break;
                    case EldeTro.eInvoiceType_t.InvoiceReciept:
                        sType = _Dictionary.Translate("Invoice", eLang) + " " + _Dictionary.Translate("Receipt", eLang);
                        break;
                    case EldeTro.eInvoiceType_t.InvoiceCredit:
                        sType = _Dictionary.Translate("Credit Invoice", eLang);
                        break;
                    case EldeTro.eInvoiceType_t.ServiceInvoice:
                        sType = _Dictionary.Translate("ServiceInvoice", eLang);
                        break;
                    case EldeTro.eInvoiceType_t.ServiceInvoiceCredit:
                        sType = _Dictionary.Translate("ServiceInvoice", eLang) + " " + _Dictionary.Translate("Credit", eLang);
                        break;
                    case EldeTro.eInvoiceType_t.Delivery:
                        sType = _Dictionary.Translate("Delivery", eLang);
                        break;
                    case EldeTro.eInvoiceType_t.RoomCharge:
                        sType = _Dictionary.Translate("RoomCharge", eLang);
                        break;
                    case EldeTro.eInvoiceType_t.DeliveryReturns:
                        sType = _Dictionary.Translate("DeliveryReturns", eLang);
                        break;
                    case EldeTro.eInvoiceType_t.VendorPayments:
                        sType = _Dictionary.Translate("VendorPayments", eLang);
                        break;
                    case EldeTro.eInvoiceType_t.PaymentLink:
                        sType = _Dictionary.Translate(eInvoiceType_t.PaymentLink.ToString(), eLang);
                        break;
                }

                string sTitle;
                if (iInvoiceInternalKey == 0)
                {
                    sTitle = _Dictionary.Translate("draft check", eLang);
                }
                else
                {
                    sTitle = sType + ": " + iInvoiceId.ToString();
                }

                sTitle = (bInitalized ? sTitle : CStr.ReverseHeb(sTitle));
                pL.sText = sTitle;
                _PosPrinter.PrintLine(pL);

                // The header's bPrint flag selects "copy" or "original", wrapped in dashes, for
                // example "--copy--". Drafts skip this line.
                if (iInvoiceInternalKey > 0)
                {

                    string s3 = bPrint ? _Dictionary.Translate("copy", eLang) : _Dictionary.Translate("original", eLang);
                    s3 = (bInitalized ? s3 : CStr.ReverseHeb(s3));
                    pL.sText = "--" + s3 + "--";
                    _PosPrinter.PrintLine(pL);
                }
                pL.bBold = false;
                // Outside the "Hebrew on an uninitialised printer" case, this line prints "Client:
                // name". Inside that case both parts are reversed, and they are joined as "name
                // :label" with left alignment.
                pL.eAlign = (eLang == eLang_t.Heb && !bInitalized ? eAlign_t.Left : eAlign_t.Right);
                if (eLang == eLang_t.Heb && !bInitalized)
                {
                    pL.sText = (bInitalized ? clientName : CStr.ReverseHeb(clientName))
                        + " :" + (bInitalized ? _Dictionary.Translate("Client", eLang) : CStr.ReverseHeb(_Dictionary.Translate("Client", eLang)));
                }
                else
                {
                    pL.sText = _Dictionary.Translate("Client", eLang) + ": " + clientName;
                }
                _PosPrinter.PrintLine(pL);

                // tbl is reused. If no lines table is found it becomes an empty table, so header
                // rows are never read as lines and the totals still print.
                if (a_ds == null)
                {
                    if (dsInvoiceLines != null)
                    {
                        tbl = this.dsInvoiceLines.Tables[0];
                    }
                    else
                    {
                        tbl = new DataTable();
                    }
                }
                else
                {
                    tbl = a_ds.Tables[1];
                }
                // tbl is non-null at this point in every path, so this block always runs.
                // bShowLines decides only whether the item and totals part prints.
                if (tbl != null || this._Inv != null)
                {
                    if (bShowLines)
                    {
                        pL = new CPosPrintLine(numChars);
                        pL.sText = new string('-', numChars);
                        _PosPrinter.PrintLine(pL);

                        pL = new CPosPrintLine(numChars);
                        // eDir 0 is used for Hebrew on an uninitialised printer and 1 otherwise.
                        // The same expression is repeated for every list and total line below.
                        pL.eDir = (eDir_t)(eLang == eLang_t.Heb && !bInitalized ? 0 : 1);
                        pL.eLineType = eLineType_t.ItemsListHeader;
                        pL.bBold = true;
                        string s2 = _Dictionary.Translate("Desc", eLang);
                        s2 = (bInitalized ? s2 : CStr.ReverseHeb(s2));
                        pL.sDesc = s2;
                        s2 = _Dictionary.Translate("Price", eLang);
                        s2 = (bInitalized ? s2 : CStr.ReverseHeb(s2));
                        pL.sDesc2 = s2;
                        _PosPrinter.PrintLine(pL);
                        pL = new CPosPrintLine(numChars);
                        pL.sText = new string('-', numChars);
                        _PosPrinter.PrintLine(pL);


                        List<GalvaRix.Invoice.CInvoiceLine> lst = new List<GalvaRix.Invoice.CInvoiceLine>();
                        // DataSet rows are copied into CInvoiceLine objects so both sources print
                        // through one loop. A missing iQty becomes 1 and a missing
                        // cDiscountPercent becomes 0. The other columns have no guard, and a bad
                        // value ends the receipt.
                        if (this._Inv == null)
                        {
                            foreach (DataRow dr in tbl.Rows)
                            {
                                GalvaRix.Invoice.CInvoiceLine newInvoiceLine;
                                newInvoiceLine = new GalvaRix.Invoice.CInvoiceLine();
                                newInvoiceLine.sDesc = dr["sLinedesc"].ToString();
                                newInvoiceLine.cPrice = System.Convert.ToDecimal(dr["cLinePrice"]);
                                try
                                {
                                    newInvoiceLine.iQty = System.Convert.ToInt16(dr["iQty"]);
                                }
                                catch
                                {
                                    newInvoiceLine.iQty = 1;
                                }
                                try
                                {
                                    newInvoiceLine.cDiscount = System.Convert.ToDecimal(dr["cDiscountPercent"]);
                                }
                                catch
                                {
                                    newInvoiceLine.cDiscount = 0;
                                }
                                newInvoiceLine.iCurrency = System.Convert.ToInt16(dr["iCurrency"]);
                                newInvoiceLine.cUnitPrice = System.Convert.ToDecimal(dr["cUnitPrice"]);
                                newInvoiceLine.cVat = System.Convert.ToDecimal(dr["cVat"]);
                                lst.Add(newInvoiceLine);
                            }
                        }
                        else
                        {
                            lst = ((GalvaRix.BBCInvoice)_Inv).lstInvoiceLines;
                        }
                        foreach (GalvaRix.Invoice.CInvoiceLine il in lst)
                        {
                            pL = new CPosPrintLine(numChars);
                            pL.eDir = (eDir_t)(eLang == eLang_t.Heb && !bInitalized ? 0 : 1);
                            pL.eLineType = eLineType_t.ItemsList;
                            s2 = il.sDesc;
                            s2 = (bInitalized ? s2 : CStr.ReverseHeb(s2));
                            pL.sDesc = s2;
                            pL.cPrice = il.cPrice;
                            pL.iQty = il.iQty;
                            pL.cDiscount = (il.cDiscount);
                            // Only lines in a foreign currency carry their own symbol. Lines in
                            // the country currency print without one.
                            if (il.iCurrency != _Token.iCountryCurrency)
                            {
                                pL.sCurrencySymbol = _Token.GetCurrencySymbol(il.iCurrency);
                            }
                            pL.cUnitPrice = il.cUnitPrice;

                            _PosPrinter.PrintLine(pL);
                        }

                        _PosPrinter.PrintLine_Simple(new string('-', numChars));

                        // The discount block uses header values only. cDiscount is printed as a
                        // percentage, followed by the amount before discount, the discount amount
                        // and cTotal in bold. In the object path the first two amounts are 0.
                        if (cDiscount > 0)
                        {
                            pL = new CPosPrintLine(numChars);
                            pL.eDir = (eDir_t)(eLang == eLang_t.Heb && !bInitalized ? 0 : 1);
                            pL.eLineType = eLineType_t.TotalList;
                            string s4 = _Dictionary.Translate("total", eLang) + " " + _Dictionary.Translate("before", eLang) + " " + _Dictionary.Translate("discount", eLang);
                            s4 = (bInitalized ? s4 : CStr.ReverseHeb(s4));
                            pL.sDesc = s4;
                            pL.sDesc += toCurrencySymbol;

                            pL.cPrice = cPriceBeforeDiscount;
                            _PosPrinter.PrintLine(pL);

                            pL = new CPosPrintLine(numChars);
                            pL.eDir = (eDir_t)(eLang == eLang_t.Heb && !bInitalized ? 0 : 1);
                            pL.eLineType = eLineType_t.TotalList;
                            s4 = _Dictionary.Translate("discount", eLang) + " %" + cDiscount.ToString();
                            s4 = (bInitalized ? s4 : CStr.ReverseHeb(s4));
                            pL.sDesc = s4;
                            pL.cPrice = cTotalDiscount;
                            _PosPrinter.PrintLine(pL);

                            s4 = _Dictionary.Translate("total", eLang) + " " + _Dictionary.Translate("after", eLang) + " " + _Dictionary.Translate("discount", eLang) + " " + toCurrencySymbol;
                            s4 = (bInitalized ? s4 : CStr.ReverseHeb(s4));

                            pL.sDesc = s4;

                            pL.cPrice = cTotal;
                            pL.bBold = true;
                            _PosPrinter.PrintLine(pL);
                        }

                        // Receipts and room charges print no VAT breakdown. Every other type
                        // prints the net amount and VAT, with the rate formatted to two decimals,
                        // for example 17 shown as "17.00".
                        switch (eInvoiceType)
                        {
                            case EldeTro.eInvoiceType_t.Reciept:
                            case EldeTro.eInvoiceType_t.RoomCharge:
                                break;

                            default:
                                pL = new CPosPrintLine(numChars);
                                pL.eDir = (eDir_t)(eLang == eLang_t.Heb && !bInitalized ? 0 : 1);
                                pL.eLineType = eLineType_t.TotalList;
                                string s4 = _Dictionary.Translate("total", eLang) + " " + _Dictionary.Translate("before", eLang) + " " + _Dictionary.Translate("vat", eLang);
                                s4 = (bInitalized ? s4 : CStr.ReverseHeb(s4));
                                pL.sDesc = s4;

                                pL.cPrice = cPriceBeforeVat;
                                _PosPrinter.PrintLine(pL);
                                pL = new CPosPrintLine(numChars);
                                pL.eDir = (eDir_t)(eLang == eLang_t.Heb && !bInitalized ? 0 : 1);
                                pL.eLineType = eLineType_t.TotalList;
                                string sVat = _Dictionary.Translate("vat", eLang) + " %" + cVat.ToString("N2");
                                sVat = (bInitalized ? sVat : CStr.ReverseHeb(sVat));
                                pL.sDesc = sVat;
                                pL.cPrice = cVatPrice;
                                _PosPrinter.PrintLine(pL);
                                break;
                        }

                        // Every type prints cAmount in bold. Only the label differs: "total" for
                        // Invoice and Reciept, and "amount due" for every other type.
                        if (eInvoiceType == eInvoiceType_t.Invoice)
                        {
                            pL = new CPosPrintLine(numChars);
                            pL.eDir = (eDir_t)(eLang == eLang_t.Heb && !bInitalized ? 0 : 1);
                            pL.eLineType = eLineType_t.TotalList;
                            string s5 = _Dictionary.Translate("total", eLang) + " " + toCurrencySymbol;
                            s5 = (bInitalized ? s5 : CStr.ReverseHeb(s5));
                            pL.sDesc = s5;
                            pL.cPrice = cAmount;
                            pL.bBold = true;
                            _PosPrinter.PrintLine(pL);
                        }
                        else
                        {
                            pL = new CPosPrintLine(numChars);
                            pL.eDir = (eDir_t)(eLang == eLang_t.Heb && !bInitalized ? 0 : 1);
                            pL.eLineType = eLineType_t.TotalList;

                            if (eInvoiceType == EldeTro.eInvoiceType_t.Reciept)
                            {
                                string s5 = _Dictionary.Translate("total", eLang) + " " + toCurrencySymbol;
                                s5 = (bInitalized ? s5 : CStr.ReverseHeb(s5));
                                pL.sDesc = s5;
                            }
                            else
                            {
                                string s4 = _Dictionary.Translate("amount due", eLang) + " " + toCurrencySymbol;
                                s4 = (bInitalized ? s4 : CStr.ReverseHeb(s4));
                                pL.sDesc = s4;
                            }
                            pL.cPrice = cAmount;
                            pL.bBold = true;
                            _PosPrinter.PrintLine(pL);
                        }
                        // For a foreign-currency invoice, adds a line with amountLocal from the
                        // division above, labelled with sCurrencySymbol. For example, 370 at rate
                        // 3.7 prints 100.
                        if (iCurrency != iCountryCurrency)
                        {
                            pL = new CPosPrintLine(numChars);
                            pL.eDir = (eDir_t)(eLang == eLang_t.Heb && !bInitalized ? 0 : 1);
                            pL.eLineType = eLineType_t.TotalList;
                            string s4 = _Dictionary.Translate("amount due", eLang) + " " + sCurrencySymbol;
                            s4 = (bInitalized ? s4 : CStr.ReverseHeb(s4));
                            pL.sDesc = s4;

                            pL.cPrice = amountLocal;
                            _PosPrinter.PrintLine(pL);
                        }

                        if (bIncludeLocalAmount)
                        {
                            pL = new CPosPrintLine(numChars);
                            pL.eDir = (eDir_t)(eLang == eLang_t.Heb && !bInitalized ? 0 : 1);
                            // The rate is formatted to four decimals. For example, 3.7 becomes
                            // "3.7000", giving text of the form "1<invoice symbol>=<country
                            // symbol>3.7000".
                            string s5 = _Dictionary.Translate("currency rates", eLang) + ": 1" + sInvCurrencySymbol + "=" + toCurrencySymbol + cExchangeRate.ToString("N4");
                            s5 = (bInitalized ? s5 : CStr.ReverseHeb(s5));
                            pL.sText = s5;
                            _PosPrinter.PrintLine(pL);
                        }

                        _PosPrinter.PrintLine_Simple(new string('-', numChars));
                    }

                    // Running sum of the tender amounts. It feeds the final "Total (local
                    // currency)" line together with the withholding amount.
                    decimal cTenderTotal = 0;

                    tbl = null;
                    // Tender source: table 0 of the separate tender set, or table 2 of the
                    // combined set. When neither exists, tbl stays null and the object tenders are
                    // used below.
                    if (this.a_ds == null)
                    {
                        if (dsInvoiceTender != null)
                        {
                            tbl = this.dsInvoiceTender.Tables[0];
                        }
                    }
                    else if (a_ds != null)
                    {
                        tbl = a_ds.Tables[2];
                    }


                    {
                        List<GalvaRix.Invoice.CInvoiceTenderLine> lstPrintTenders = new List<GalvaRix.Invoice.CInvoiceTenderLine>();
                        if (tbl != null)
                        {
                            if (tbl.Rows.Count > 0)
                            {
                                foreach (DataRow Dr in tbl.Rows)
                                {
                                    GalvaRix.Invoice.CInvoiceTenderLine newTender = new GalvaRix.Invoice.CInvoiceTenderLine();
                                    newTender.iTenderId = Convert.ToInt16(Dr["iTenderId"]);
                                    newTender.cAmount = System.Convert.ToDecimal(Dr["cTenderPrice"]);
                                    newTender.sDetails = Dr["sDetails"].ToString();
                                    newTender.iCurrency = Convert.ToInt16(Dr["iCurrency"]);
                                    decimal cTenderForignPrice = System.Convert.ToDecimal(Dr["cTenderForignPrice"]);
                                    // The per-tender rate is local price divided by foreign price.
                                    // For example, cTenderPrice 370 and cTenderForignPrice 100
                                    // give 3.7. A zero foreign price throws, and the outer catch
                                    // ends the receipt.
                                    newTender.cExchangeRate = newTender.cAmount / cTenderForignPrice;


                                    lstPrintTenders.Add(newTender);
                                }
                            }
                        }
                        else
                        {
                            // The cast assumes _Inv is a BBCInvoice. With DataSets and no tender
                            // table, _Inv is null and no tenders are printed.
                            if (_Inv != null && ((GalvaRix.BBCInvoice)_Inv).lstTenderLines != null)
                            {
                                lstPrintTenders = ((GalvaRix.BBCInvoice)_Inv).lstTenderLines;
                            }
                        }

                        // The whole payment section, including withholding and the local total,
                        // prints only when at least one tender exists.
                        if (lstPrintTenders.Count > 0)
                        {
                            pL = new CPosPrintLine(numChars);

                            pL.eDir = (eDir_t)(eLang == eLang_t.Heb && !bInitalized ? 0 : 1);
                            pL.bBold = true;
                            string s2 = _Dictionary.Translate("Payment details", eLang);
                            s2 = (bInitalized ? s2 : CStr.ReverseHeb(s2));
                            pL.sText = s2;
                            _PosPrinter.PrintLine(pL);

                            foreach (GalvaRix.Invoice.CInvoiceTenderLine Dr in lstPrintTenders)
                            {
                                Int16 iTenderId = Dr.iTenderId;
                                decimal cAmount2 = Dr.cAmount;
                                cTenderTotal += cAmount2;
                                string sTenderDetails = Dr.sDetails;
                                iTenderCurrency = Dr.iCurrency;
                                // Dividing the amount by its rate gives the amount in the tender's
                                // own currency. For the DataSet tender above, 370 / 3.7 prints
                                // 100. That figure, not the local amount, is printed on the tender
                                // line.
                                decimal invCurrencyExchangeRate = Dr.cAmount / Dr.cExchangeRate;

                                String sTenderSymbol = _Token.GetCurrencySymbol(iTenderCurrency);
                                if (iTenderCurrency == 0)
                                {
                                    sTenderSymbol = eLang == eLang_t.Heb ? "שח" : "ILS";
                                }

                                pL = new CPosPrintLine(numChars);

                                pL.eDir = (eDir_t)(eLang == eLang_t.Heb && !bInitalized ? 0 : 1);
                                pL.eLineType = eLineType_t.TotalList;
                                string lang = "";
                                // Known tender types print a translated name. Any other id prints
                                // the number itself, followed by the tender's currency symbol.
                                switch (iTenderId)
                                {
                                    case (int)eTenderType_t.Cash:
                                        lang = _Dictionary.Translate("Cash", eLang);
                                        break;
                                    case (int)eTenderType_t.Check:
                                        lang = _Dictionary.Translate("check_payMath", eLang);
                                        break;
                                    case (int)eTenderType_t.CreditCard:
                                        lang = _Dictionary.Translate("credit card", eLang);
                                        break;
                                    case (int)eTenderType_t.BankTrans:
                                        lang = _Dictionary.Translate("bank transfer", eLang);
                                        break;
                                    case (int)eTenderType_t.Vauchers:
                                        lang = _Dictionary.Translate("Vouchers", eLang);
                                        break;
                                    default:
                                        lang = iTenderId.ToString();
                                        break;
                                }
                                lang = lang + " " + sTenderSymbol;
                                lang = (bInitalized ? lang : CStr.ReverseHeb(lang));
                                pL.sDesc = lang;

                                pL.cPrice = invCurrencyExchangeRate;
                                if (iTenderCurrency != _Token.iCountryCurrency)
                                {
                                    pL.sCurrencySymbol = sTenderSymbol;
                                }
                                _PosPrinter.PrintLine(pL);
                                // sDetails is split on ';'. Field 1 equal to "2" or "3", together
                                // with field 2 above 1, adds an instalment line. For example,
                                // "x;3;6" prints "Payments X6". Too few fields or a non-numeric
                                // count skips the line silently.
                                if (iTenderId == (Int16)eTenderType_t.CreditCard)
                                {
                                    try
                                    {

                                        String[] ss = sTenderDetails.Split(Convert.ToChar(";"));
                                        string sCreditPayDetails = ss[1];
                                        if (sCreditPayDetails == "2" || sCreditPayDetails == "3")
                                        {
                                            int num = Convert.ToInt32(ss[2]);
                                            if (num > 1)
                                            {
                                                pL = new CPosPrintLine(numChars);

                                                pL.eDir = (eDir_t)(eLang == eLang_t.Heb && !bInitalized ? 0 : 1);
                                                pL.eLineType = eLineType_t.Reg;
                                                s2 = _Dictionary.Translate("Payments", eLang);
                                                pL.sDesc = s2 + " X" + num.ToString();
                                                _PosPrinter.PrintLine(pL);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            // The withholding amount prints only when it is non-zero, labelled
                            // with the invoice currency symbol. It is also added to the local
                            // total below.
                            if (cNikuyMasBaMakor != 0)
                            {
                                pL = new CPosPrintLine(numChars);

                                pL.eDir = (eDir_t)(eLang == eLang_t.Heb && !bInitalized ? 0 : 1);
                                pL.eLineType = eLineType_t.TotalList;
                                string s3 = _Dictionary.Translate("cNikuyMasBaMakor", eLang) + "(" + _Dictionary.Translate("local currency", eLang) + ")";
                                s3 = s3 + " " + sCurrencySymbol;
                                s3 = (bInitalized ? s3 : CStr.ReverseHeb(s3));
                                pL.sDesc = s3;
                                pL.cPrice = cNikuyMasBaMakor;
                                _PosPrinter.PrintLine(pL);
                            }
                            pL = new CPosPrintLine(numChars);

                            pL.eDir = (eDir_t)(eLang == eLang_t.Heb && !bInitalized ? 0 : 1);
                            pL.eLineType = eLineType_t.TotalList;
                            string sTotal = _Dictionary.Translate("Total", eLang) + "(" + _Dictionary.Translate("local currency", eLang) + ")";
                            sTotal = sTotal + " " + toCurrencySymbol;
                            sTotal = (bInitalized ? sTotal : CStr.ReverseHeb(sTotal));
                            pL.sDesc = sTotal;
                            // Local total is the tender sum plus withholding. For example, tenders
                            // of 100 and 250 with 20 withheld give 370.
                            pL.cPrice = cTenderTotal + cNikuyMasBaMakor;
                            // This line is sent through _PrintLine with pL's sText and its bold,
                            // double-size and centre flags, not through PrintLine like the other
                            // total lines.
                            _PosPrinter._PrintLine(pL.sText, pL.bBold, pL.eFontSize == EZMisc.ePosPrinterFontSize_t.Double, pL.eAlign == EZMisc.eAlign_t.Center);

                            _PosPrinter.PrintLine_Simple(new string('-', numChars));
                        }

                        // The remark prints left aligned between blank lines, with the "Ref"
                        // label, and is reversed on an uninitialised printer.
                        if (sRemark.Length > 0)
                        {
                            _PosPrinter.PrintLine_Simple("\n");
                            string s3 = _Dictionary.Translate("Ref", eLang) + ": " + sRemark;
                            s3 = (bInitalized ? s3 : CStr.ReverseHeb(s3));
                            pL = new CPosPrintLine(numChars);
                            pL.eDir = (eDir_t)(eLang == eLang_t.Heb && !bInitalized ? 0 : 1);
                            pL.sText = s3;
                            pL.eAlign = eAlign_t.Left;
                            _PosPrinter.PrintLine(pL);
                            _PosPrinter.PrintLine_Simple("\n");
                        }
                        // Room charge receipts end with blank room, name and signature fields, so
                        // the guest can fill them in by hand.
                        if (eInvoiceType == EldeTro.eInvoiceType_t.RoomCharge)
                        {
                            string sRoomNo = _Dictionary.Translate("room", eLang) + ": _________________";
                            sRoomNo = (bInitalized ? sRoomNo : CStr.ReverseHeb(sRoomNo));
                            pL = new CPosPrintLine(numChars);
                            pL.eDir = (eDir_t)(eLang == eLang_t.Heb && !bInitalized ? 0 : 1);
                            pL.sText = sRoomNo;
                            _PosPrinter.PrintLine(pL);

                            _PosPrinter.PrintLine_Simple("\n");

                            string sName = _Dictionary.Translate("Name", eLang) + ": _________________";
                            sName = (bInitalized ? sName : CStr.ReverseHeb(sName));
                            pL.sText = sName;
                            _PosPrinter.PrintLine(pL);
                            _PosPrinter.PrintLine_Simple("\n");
                            string sSignature = _Dictionary.Translate("Signature", eLang) + ": _________________";
                            sSignature = (bInitalized ? sSignature : CStr.ReverseHeb(sSignature));
                            pL.sText = sSignature;
                            _PosPrinter.PrintLine(pL);
                            _PosPrinter.PrintLine_Simple("\n");
                        }
                        // The bottom line prints centred and bold only when it is non-empty.
                        string s4 = sBottomLine;
                        s4 = (bInitalized ? s4 : CStr.ReverseHeb(s4));

                        if (sBottomLine.Length > 0)
                        {
                            pL = new CPosPrintLine(numChars);
                            pL.eDir = (eDir_t)(eLang == eLang_t.Heb && !bInitalized ? 0 : 1);
                            pL.bBold = true;
                            pL.sText = s4;
                            pL.eAlign = eAlign_t.Center;

                            _PosPrinter.PrintLine(pL);
                        }
                    }
                }

                _PosPrinter.PrintLine_Simple("\n");
                _PosPrinter.PrintLine_Simple("\n");
                // Feed and cut each have their own try, so a printer without either ability still
                // reaches the timing log and the release.
                try
                {
                    _PosPrinter.FeedLines(3);
                }
                catch
                {
                }

                try
                {
                    _PosPrinter.CutPaper(eCutPaper_t.FullPartial);
                }
                catch
                {
                }

                TimeSpan ts = DateTime.Now - dd;
                if (!_bOnDifferentThread)
                {
                    // Seconds and milliseconds are written as separate components. For example,
                    // 1.25 s logs "1:250".
                    CLogger.LogErr("CashReg SpeedCheck _PosPrinter.Print, " + ts.Seconds + ":" + ts.Milliseconds);
                }
            }

            catch (Exception ex)
            {
                // Any failure inside the try ends the rest of the receipt here. The exception is
                // logged unless _bOnDifferentThread is set and is not rethrown.
                if (!_bOnDifferentThread)
                {
                    CLogger.LogErr("CInvoice.PosPrint", ex.Message);
                }
            }
            finally
            {

                // Release runs after success, after the early return for an empty header, and
                // after any caught failure. A null printer is the only case where it is skipped.
                if (_PosPrinter != null)
                {
                    DateTime dd = DateTime.Now;
                    _PosPrinter.Release();
                    TimeSpan ts = DateTime.Now - dd;
                    if (!_bOnDifferentThread)
                    {
                        CLogger.LogErr("CashReg SpeedCheck _PosPrinter.Release, " + ts.Seconds + ":" + ts.Milliseconds);
                    }
                }
            }

        }
    }
}
