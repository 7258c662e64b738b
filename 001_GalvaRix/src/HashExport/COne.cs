/*
 * Builds a fixed-width bookkeeping export from invoice data. Fill prepares the account lookups,
 * parameters and header record. LoadDataSets then groups the rows of three data views into invoice
 * headers, and FillLines turns each header into move-in lines appended to lstMoveInLines and sets
 * the footer totals. WriteToFile writes the header record, every move-in line and the footer
 * record to one text file. Fill must run before WriteToFile, because Fill creates HeaderLine and
 * fills the line list. lstHeaders is shared state that is rebuilt on each load.
 */
using EldeTro;
using TorteLin.External.Services.Hash;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace GalvaRix.HashExport
{
    public class COne : BCBookKeepingExport
    {
        /// <summary>
        /// Headers keyed by item id, invoice type and internal key joined with "~". LoadDataSets
        /// clears and refills it, and both FillLines and the footer totals enumerate it.
        /// </summary>
        Dictionary<string, CInvoiceHeader> lstHeaders = new Dictionary<string, CInvoiceHeader>();
        /// <summary>
        /// Footer record. FillLines sets its counts and totals only when every tender line found a
        /// cash account.
        /// </summary>
        COne_FooterLine FooterLine = new COne_FooterLine();
        /// <summary>
        /// Created in Fill from the company code and null until then. Calling WriteToFile before
        /// Fill throws inside its try block and returns false.
        /// </summary>
        COne_HeaderLine HeaderLine;
        /// <summary>
        /// Runs the steps in order and stops at the first one that returns false. Any exception
        /// turns the result false, and sErrMsg then carries only the messages FillLines appended.
        /// </summary>
        public override bool Fill(ref string sErrMsg)
        {
            bool bRet = true;
            try
            {
                // The lookup objects are created on first use from the database interface. The
                // income-account repository is built from the base class's _Items and
                // _iInvoiceItemId.
                if (_BarcodesRepo == null)
                {
                    _BarcodesRepo = new CBarcodesRepo(_DBInterface, _Items, EldeTro.eLang_t.Heb, _iInvoiceItemId);
                }

                if (_AccKupa == null)
                {
                    _AccKupa = new CAccKupa(_DBInterface);
                }

                _AccKupa = new CAccKupa(_DBInterface);

                bRet = InitParams();
                // Built before loading, so the header record exists even when a later step fails.
                // An empty company code keeps the record's default.
                HeaderLine = new COne_HeaderLine(_Params.sHash_sCompanyCode);
                if (bRet) bRet = LoadDataSets();
                if (bRet) bRet = FillLines(ref sErrMsg);
            }
            catch (Exception ex)
            {
                bRet = false;
            }

            return bRet;
        }
        /// <summary>
        /// Renders each move-in line with invoice index 0. The header and footer records that
        /// WriteToFile adds are left out.
        /// </summary>
        public override string[] FileLines()
        {
            COne_MoveInLine ln;
            ArrayList arr = new ArrayList();

            for (int iLine = 0; iLine < lstMoveInLines.Count; iLine++)
            {
                ln = ((COne_MoveInLine)lstMoveInLines[iLine]);

                arr.Add(ln.ToString());
            }

            return (string[])(arr.ToArray(typeof(string)));
        }
        /// <summary>
        /// Makes sure a target folder exists, then appends one block (header, lines, footer) to a
        /// fixed file name. Any failure while writing returns false.
        /// </summary>
        public override bool WriteToFile(string sDirPath)
        {
            bool bRet = true;
            string sFilePath;
            COne_MoveInLine ln = null;

            /// create folder If not exists
            if (!System.IO.Directory.Exists(sDirPath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(sDirPath);
                }
                catch { }
            }


            // use default dir path if not exists
            if (!System.IO.Directory.Exists(sDirPath))
            {
                // Fallback folder, used when the requested folder still does not exist after the
                // create attempt. A failed create is ignored; the open below then fails into the
                // catch.
                sDirPath = @"C:\Hash";
            }

            // create folder if not exists
            if (!System.IO.Directory.Exists(sDirPath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(sDirPath);
                }
                catch { }
            }



            sFilePath = sDirPath + "\\KALTA212.txt";

            // iinvidx numbers invoices in output order and rises each time the invoice id changes,
            // so lines with invoice ids 10, 10, 11 get indices 1, 1, 2. Because iLastInvoice
            // starts at 0, a first line with invoice id 0 keeps index 0.
            int iinvidx = 0;
            int iLastInvoice = 0;
            try
            {
                // Append mode adds this run's block after any earlier content. The encoding name
                // comes from the parameters, and an unknown name throws into the catch.
                using (StreamWriter out1 = new StreamWriter(sFilePath, true, Encoding.GetEncoding(_Params.sEncoding)))
                {
                    out1.WriteLine(HeaderLine.ToString());

                    for (int i = 0; bRet && (i < lstMoveInLines.Count); i++)
                    {
                        ln = (COne_MoveInLine)lstMoveInLines[i];

                        if (ln.iInvoiceId != iLastInvoice)
                        {
                            iinvidx++;
                            iLastInvoice = ln.iInvoiceId;
                        }

                        out1.WriteLine((ln.ToString(iinvidx)));
                    }

                    out1.WriteLine(FooterLine.ToString());

                    out1.Flush();
                    out1.Close();
                }
            }
            catch (Exception ex)
            {
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// For each header it builds a debit client line, one credit income line per invoice line
        /// and, when tender filling is on, debit receipt lines. All of them go into lstMoveInLines
        /// with one running line counter. Returns false and fills sErrMsg when a tender has no cash
        /// account.
        /// </summary>
        protected override bool FillLines(ref string sErrMsg)
        {
            bool bRet = true;
            bool bFillTenderLines = false;

            // Cleared when a tender line finds no cash account or an exception occurs. Once it is
            // false, no later header gets a client line or tender lines, the footer is left
            // untouched, and the method returns false.
            bool bAllTenderLinesAssigned = true;

            bool bNotFirstInvoice;


            COne_MoveInLine ln;
            int i = 0;

            decimal cTot = 0;

            string sAccOpositDefault = "";

            string sLastAccKupa = "";
            decimal cLastAccKupaAmount = 0;

            COne_MoveInLine FooterLine_FirstForeignLine = null;


            try
            {
                ArrayList lstInvoiceLines = new ArrayList();
                ArrayList lstTenderLines = new ArrayList();


                // The account and amount trackers and the VAT total are reset for each header.
                foreach (KeyValuePair<string, CInvoiceHeader> pair in lstHeaders)
                {
                    CInvoiceHeader header = pair.Value;

                    sLastAccKupa = "";
                    cLastAccKupaAmount = 0;

                    cTot = 0;
                    bNotFirstInvoice = (header.iInvoiceType == 3);

                    string sConstAccId;

                    sConstAccId = header.sHashClientId;

                    // A header with zero VAT selects the no-VAT default accounts for both client
                    // and income; any nonzero VAT selects the VAT ones.
                    bool bHeaderCheckVat = (header.cVat == 0);
                    bool bHeaderPriceWithNoVat = header.bPriceWithNoVat;
                    // An empty hash client id falls back to a default client account. LoadDataSets
                    // leaves it empty when the client id is not positive.
                    if (sConstAccId.Length == 0)
                    {
                        sConstAccId = bHeaderCheckVat ? _Params.sAccClient_NoNeedVat : _Params.sAccClient_MustVat;
                    }

                    //// FILL  HEADER Line

                    // client or kupa
                    COne_MoveInLine fstLn = null;
                    if (bAllTenderLinesAssigned)
                    {
                        // Every header whose type is not 1 gets a client line. Type 1 headers get
                        // one only when tender lines are being filled.
                        if ((bRet && header.iInvoiceType != 1) || (bRet && bFillTenderLines && header.iInvoiceType == 1))
                        {
                            ln = new COne_MoveInLine(_Params);
                            fstLn = ln;
                            ln.eLineType = eOneLineType_t.ClientInv;
                            ln.iInvoiceId = header.iInvoiceId;

                            // i is a single running counter across all headers, shared by client,
                            // income and tender lines.
                            ln.iLineIndex = ++i;


                            ln.sRef1 = ln.iInvoiceId.ToString();
                            ln.sRef2 = header.iOrderId.ToString();
                            ln.dtCreated = header.dtCreated;
                            ln.dtValue = header.dtValue;
                            ln.dtPayment = header.dtPayment;
                            ln.sAcc = sConstAccId;

                            // When enabled, the client account is replaced by the cash account of
                            // the header's first tender, if the lookup returns one. Any failure in
                            // this block leaves the client account unchanged.
                            if (_Params.bHash_KupaAccAsClientAcc)
                            {
                                try
                                {
                                    Int16 iCCPayments = 0;

                                    if (header.lstTenderLines != null && header.lstTenderLines.Count > 0)
                                    {
                                        /// only one lien per invoice documnet
                                        CTenderLine tenderLine = header.lstTenderLines[0];

                                        // For tender id 3, the first character of sDetails is read
                                        // as the payment count for the lookup. An empty, null or
                                        // non-digit value falls back to 1; other tenders pass 0.
                                        if (tenderLine.iTenderId == 3)
                                        {
                                            string tmp = tenderLine.sDetails;
                                            try
                                            {

                                                iCCPayments = Convert.ToInt16(tmp.Substring(0, 1));
                                            }
                                            catch { iCCPayments = 1; }
                                        }
                                        ln.iCurrency = tenderLine.iCurrency;
                                        string accKupa = _AccKupa.GetAccKupa(header.iItemId, header.iResItemId, tenderLine.iTenderId, ln.iCurrency, iCCPayments);

                                        if (!string.IsNullOrEmpty(accKupa))
                                        {
                                            ln.sAcc = accKupa;
                                        }
                                    }
                                }
                                catch { }
                            }

                            // The currency was needed only for the account lookup; the client line
                            // is always written with currency 0.
                            ln.iCurrency = 0;
                            // Starting gross total (net amount plus VAT). The income loop below
                            // replaces it with the sum of its lines when the header has lines.
                            ln.cAmount = header.cAmount_NoVat + header.cVat;
                            ln.cVat = header.cVat;
                            ln.sAccOposit = sAccOpositDefault;
                            ln.eDeditCredit = eDeditCredit_t.Debit;
                            ln.sRemark = ln.sDetails = header.sClientName;

                            lstMoveInLines.Add(ln);
                        }
                    }

                    // fill Lines
                    for (int iLine = 0; (bRet && (header.iInvoiceType != 1) && (iLine < header.lstLines.Count)); iLine++)
                    {

                        // One credit income line per invoice line, built only for headers whose
                        // type is not 1.
                        CInvoiceLine Line = header.lstLines[iLine];


                        ln = new COne_MoveInLine(_Params);
                        lstInvoiceLines.Add(ln);

                        ln.eLineType = eOneLineType_t.Income;
                        ln.iInvoiceId = header.iInvoiceId;

                        ln.iLineIndex = ++i;

                        ln.sRef1 = ln.iInvoiceId.ToString();
                        ln.sRef2 = header.iOrderId.ToString();
                        ln.dtCreated = header.dtCreated;
                        ln.dtValue = header.dtValue;
                        ln.dtPayment = header.dtPayment;

                        int iReplaceWithItemInternalKey = Line.iItemInternalKey;
                        Int16 iSalesType = Line.iRefType;
                        Int16 iCCPayments = 0;

                        // The income account comes from the barcode repository by item, sales
                        // segment, sales type, item key and VAT state. The payment count passed is
                        // always 0 here.
                        ln.sAcc = _BarcodesRepo.GetIncomeAcc(
                            header.iItemId, header.iResItemId, header.iSalesSegment,
                            iCCPayments, iSalesType,
                            iReplaceWithItemInternalKey, bHeaderCheckVat);

                        if (ln.sAcc.Length == 0)
                        {
                            ln.sAcc = bHeaderCheckVat ? _Params.sAccIncome_NoNeedVat : _Params.sAccIncome_MustVat;
                        }
                        // The opposite account is the client account, pairing each credit with the
                        // header's debit line.
                        ln.sAccOposit = sConstAccId;
                        ln.iCurrency = Line.iCurrency;
                        ln.cAmount = Line.cAmount_NoVat + Line.cVat;

                        // The client line's amount becomes the sum of the income lines' gross
                        // amounts. For lines of 117.00 and 58.50 it is 117.00 after the first and
                        // 175.50 after the second.
                        fstLn.cAmount = (iLine == 0) ? ln.cAmount : fstLn.cAmount + ln.cAmount;

                        // The foreign amount is the gross amount divided by the line's rate,
                        // rounded to 2 places: 370.00 at rate 3.7 gives 100.00. A rate of 0 throws
                        // into the outer catch and fails the whole fill.
                        if (ln.iCurrency > 0)
                        {
                            ln.cExchangeRate = Line.cExchangeRate;
                            ln.cAmountForiegn = Math.Round(ln.cAmount / ln.cExchangeRate, 2);

                        }
                        ln.cVat = Line.cVat;
                        ln.eDeditCredit = eDeditCredit_t.Credit;

                        cTot += ln.cVat;

                        ln.sVatCode = (Line.cVat == 0) ? "" : "";
                        ln.sYaadTamhiri = "";
                        ln.sRemark = ln.sDetails = header.sClientName;
                        ln.iQty = Line.iQty;

                        lstMoveInLines.Add(ln);

                        if (FooterLine_FirstForeignLine == null && ln.iCurrency > 0)
                        {
                            FooterLine_FirstForeignLine = ln;
                        }
                    }



                    /// FILL Tender  Lines
                    sLastAccKupa = "";
                    cLastAccKupaAmount = 0;


                    // --- Tender_1
                    for (int iLine = 0; (bFillTenderLines & bAllTenderLinesAssigned && (iLine < header.lstTenderLines.Count)); iLine++)
                    {
                        /*
                         * 1.5.18 
                            יש לשים לב !!!!!!!!
                            פעולות מסוג קבלה וזיכוי לא מכילות פרטי תשלום ואת אלה יש למשוך מקובץ הקבלות.
                            כדי להבין איזה סוג תשלום יש לקבל בשורת חובה שורות קבלה, יש לשבץ לקבלת כל שורת עסקה.
                            ולכן, תשלום מסוג מזומן יקבל שורת חובה בחשבון המזומן, תשלום בצ'ק יקבל שורת חובה בחשבון צ'קים שהגדרנו, 
                         * כנ"ל לגבי כרטיס אשראי וכנ"ל לגבי שאר סוגי התשלומים.
                            רק המקרה הייחודי הוא תשלום בשובר מזומן. שובר הינו סוג של מזומן ולכן סוג תשלום זה יקבל שורת חובה בחשבון המזומן!!!
                            **/
                        CTenderLine tenderLine = header.lstTenderLines[iLine];

                        // One debit receipt line per tender line, carrying the header's dates.
                        // sRef2 stays empty.
                        ln = new COne_MoveInLine(_Params);
                        lstTenderLines.Add(ln);

                        ln.eLineType = eOneLineType_t.Reciept;
                        ln.iInvoiceId = header.iInvoiceId;

                        ln.iLineIndex = ++i;

                        ln.sRef1 = ln.iInvoiceId.ToString();

                        ln.sRef2 = "";

                        ln.dtCreated = header.dtCreated;
                        ln.dtValue = header.dtValue;
                        ln.dtPayment = header.dtPayment;

                        short iTender = tenderLine.iTenderId;

                        short iCCPayments = 0;
                        short iNumPayments = 1;
                        string[] dat = null;
                        // For credit card tenders, the first character of sDetails is the card
                        // payment count used for the lookup (1 if unreadable). Its
                        // semicolon-separated field 2 is the installment count, left at 1 if
                        // missing or unreadable, and fields 3 and 4 are used for the split below.
                        if (iTender == (short)eTenderType_t.CreditCard)
                        {
                            string tmp = tenderLine.sDetails;
                            try
                            {

                                iCCPayments = Convert.ToInt16(tmp.Substring(0, 1));

                            }
                            catch { iCCPayments = 1; }

                            dat = tmp.Split(Convert.ToChar(";"));
                            try
                            {
                                iNumPayments = Convert.ToInt16(dat[2]);
                            }
                            catch { }
                        }

                        ln.iCurrency = tenderLine.iCurrency;


                        ln.sAcc = _AccKupa.GetAccKupa(header.iItemId, header.iResItemId, iTender, ln.iCurrency, iCCPayments);

                        // With no cash account, the fill is marked failed and a message is
                        // appended to sErrMsg. It names the invoice, the tender kind and whether
                        // the currency is local. The line is still added below.
                        if (ln.sAcc.Length == 0)
                        {
                            bAllTenderLinesAssigned = false;
                            string sMsg = "";
                            switch (iTender)
                            {
                                case (short)eTenderType_t.Cash: sMsg += "מזומן"; break;
                                case (short)eTenderType_t.Check: sMsg += "שיקים"; break;
                                case (short)eTenderType_t.CreditCard: sMsg += "כ. אשראי"; break;
                                case (short)eTenderType_t.BankTrans: sMsg += "העבר בנקאית"; break;
                                default: sMsg += "סוג תשלום לא ידוע"; break;
                            }

                            if (ln.iCurrency == (short)RalteRia.Data.Types.eCurrency_t.ILS) sMsg += " שקלי"; else
                            {
                                sMsg += " מטבע חוץ";
                            }

                            sErrMsg +=
                                ln.iInvoiceId.ToString() + ": חשבון קופה אינו מוגדר" + "\n" + sMsg;
                        }


                        ln.sAccOposit = sConstAccId;

                        // A single line is written unless the tender is a credit card with more
                        // than one installment and separate value dates are enabled.
                        if (iTender != (short)eTenderType_t.CreditCard || iNumPayments <= 1 || !_Params.bSapareateValueDate_OnCCPayments)
                        {
                            ln.cAmount = tenderLine.cAmount;

                            if (ln.iCurrency > 0)
                            {
                                ln.cExchangeRate = tenderLine.cExchangeRate;
                                // Rounded to 4 places here, then to 2 when the record is rendered.
                                ln.cAmountForiegn = ln.cAmount / ln.cExchangeRate;
                                ln.cAmountForiegn = Math.Round(ln.cAmountForiegn, 4);
                            }

                            // Records this tender's account when none is recorded yet or when its
                            // amount exceeds the recorded amount. The stored amount is multiplied
                            // by the exchange rate when that rate is above 1.
                            if (sLastAccKupa.Length == 0 || ln.cAmount > cLastAccKupaAmount)
                            {
                                sLastAccKupa = ln.sAcc;
                                cLastAccKupaAmount = ln.cAmount * ((ln.cExchangeRate > 1.0M) ? ln.cExchangeRate : 1.0M);
                            }

                            ln.eDeditCredit = eDeditCredit_t.Debit;
                            ln.sRemark = ln.sDetails = header.sClientName;

                            lstMoveInLines.Add(ln);
                        }
                        else
                        {
                            // Installment split: dat[3] is the first installment and dat[4] each
                            // later one, both given the sign of the tender amount, with value
                            // dates one month apart from dtCreated. For 3 installments of 100 then
                            // 50 on a tender of -200, the lines are -100, -50 and -50, dated
                            // dtCreated, +1 month and +2 months. A missing field throws into the
                            // outer catch.
                            decimal cAmountFirst = Convert.ToDecimal(dat[3]);
                            decimal cAmountDif = Convert.ToDecimal(dat[4]);
                            decimal cAmt = tenderLine.cAmount;
                            DateTime dt = header.dtCreated;

                            COne_MoveInLine fstTendLine = new COne_MoveInLine(_Params);
                            // Keeps a copy of the fully set first line, so later installments
                            // start from the same account, refs and currency before their own
                            // amount and date are set.
                            fstTendLine.Dup(ln);

                            for (int ii = 0; ii < iNumPayments; ii++)
                            {
                                if (ii > 0)
                                {
                                    ln = new COne_MoveInLine(_Params);
                                    ln.Dup(fstTendLine);
                                }

                                decimal cAmt_part = ((ii == 0) ? cAmountFirst : cAmountDif) * ((cAmt < 0) ? -1 : 1);

                                ln.cAmount = cAmt_part;
                                ln.dtValue = dt.AddMonths(ii);

                                if (ln.iCurrency > 0)
                                {
                                    ln.cExchangeRate = tenderLine.cExchangeRate;
                                    ln.cAmountForiegn = cAmt_part / ln.cExchangeRate;
                                    ln.cAmountForiegn = Math.Round(ln.cAmountForiegn, 4);
                                }

                                if (sLastAccKupa.Length == 0 || Math.Abs(cAmt_part) > Math.Abs(cLastAccKupaAmount))
                                {
                                    sLastAccKupa = ln.sAcc;
                                    cLastAccKupaAmount = cAmt_part * ((ln.cExchangeRate > 1.0M) ? ln.cExchangeRate : 1.0M);
                                }

                                ln.eDeditCredit = eDeditCredit_t.Debit;
                                ln.sRemark = ln.sDetails = header.sClientName;
                                lstMoveInLines.Add(ln);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the loop fails the fill. Lines already added stay in
                // lstMoveInLines.
                bAllTenderLinesAssigned = false;
            }

            // Totals are taken from the headers, not from the generated lines. Credits are the sum
            // of net amount plus VAT over headers whose type is not 1, and debits are set equal to
            // credits.
            if (bAllTenderLinesAssigned)
            {
                HeaderLine.dtMonth = _dtStart;
                FooterLine.iTotal_InvoiceLines = FooterLine.iTotal_Invoices = 0;
                FooterLine.cTotal_Credits = FooterLine.cTotal_Debits = 0;

                foreach (KeyValuePair<string, CInvoiceHeader> pair in lstHeaders)
                {
                    CInvoiceHeader header = pair.Value;
                    if (header.iInvoiceType != 1)
                    {
                        FooterLine.cTotal_Credits += header.cAmount_NoVat + header.cVat;
                        FooterLine.iTotal_InvoiceLines += header.lstLines.Count;
                        FooterLine.iTotal_Invoices++;
                    }
                }
                //// Totals
                FooterLine.cTotal_Debits = FooterLine.cTotal_Credits;

            }

            return bAllTenderLinesAssigned;
        }



        /// <summary>
        /// Rebuilds lstHeaders from _dvHeader, then attaches each _dvLines and _dvTender row to its
        /// header by a key such as 5~2~1007. Rows whose key matches no header's sKey are dropped.
        /// Any exception returns false and leaves lstHeaders partly filled: for example a duplicate
        /// header key rejected by Dictionary.Add, or an item id outside the Int16 range.
        /// </summary>
        bool LoadDataSets()
        {
            bool bRet = true;

            CLstClients colClients = new CLstClients(_DBInterface);

            lstHeaders.Clear();
            try
            {
                string sKey;

                DataView dvHeader = _dvHeader;
                DataView dvLines = _dvLines;
                DataView dvTender = _dvTender;

                DataRowView dr;

                for (int iLine = 0; iLine < dvHeader.Count; iLine++)
                {
                    dr = dvHeader[iLine];

                    CInvoiceHeader ClsHeader = new CInvoiceHeader();
                    ClsHeader.Fill(dr);

                    // The client name and hash id are read only for a positive client id.
                    // Otherwise both are empty, which sends FillLines to the default client
                    // accounts.
                    ClsHeader.sClientName = (ClsHeader.iClientId > 0) ? dr["sClientName"].ToString() : "";
                    ClsHeader.sHashClientId = (ClsHeader.iClientId > 0) ? dr["sHashClientId"].ToString() : "";
                    lstHeaders.Add(ClsHeader.sKey, ClsHeader);
                }

                for (int iLine = 0; iLine < dvLines.Count; iLine++)
                {
                    dr = dvLines[iLine];
                    Int16 iLineItem = Convert.ToInt16(dr["iItemId"]);
                    Int16 iInvoiceType;

                    int iInvoiceInternalKey = Convert.ToInt32(dr["iInvoiceInternalKey"]);
                    iInvoiceType = Convert.ToInt16(dr["iInvoiceType"]);

                    sKey = iLineItem.ToString() + "~" + iInvoiceType.ToString() + "~" + iInvoiceInternalKey.ToString();
                    if (lstHeaders.ContainsKey(sKey))
                    {
                        CInvoiceHeader header = lstHeaders[sKey];

                        CInvoiceLine line = new CInvoiceLine();
                        // The line is filled using the header's price-without-VAT flag, type and
                        // document discount, so headers must be loaded before lines.
                        line.Fill(dr, header.bPriceWithNoVat, header.iInvoiceType, header.cDocDiscountPercent);
                        header.lstLines.Add(line);
                    }
                }

                for (int iLine = 0; iLine < dvTender.Count; iLine++)
                {
                    dr = dvTender[iLine];

                    Int16 iLineItem = Convert.ToInt16(dr["iItemId"]);
                    Int16 iInvoiceType;
                    int iInvoiceInternalKey = Convert.ToInt32(dr["iInvoiceInternalKey"]);
                    iInvoiceType = Convert.ToInt16(dr["iInvoiceType"]);

                    sKey = iLineItem.ToString() + "~" + iInvoiceType.ToString() + "~" + iInvoiceInternalKey.ToString();
                    if (lstHeaders.ContainsKey(sKey))
                    {
                        CInvoiceHeader header = lstHeaders[sKey];

                        CTenderLine line = new CTenderLine();
                        line.Fill(dr);
                        header.lstTenderLines.Add(line);
                    }
                }
            }
            catch
            {
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// Delegates directly to the base class's InitParams.
        /// </summary>
        protected bool InitParams()
        {

            return base.InitParams();
        }
    }

}
