/*
 * Exports invoices as pipe-separated fixed-width lines built from CNextERP_MoveInLine objects.
 * Fill creates the barcode and cash-account repositories when they are missing, then calls
 * InitParams, LoadDataSets and FillLines in that order and stops at the first step that returns
 * false. Any exception makes Fill return false. LoadDataSets groups header, line and tender rows
 * into lstHeaders. FillLines turns each header's lines into income moves and each tender into one
 * or more payment moves, all appended to lstMoveInLines. FileLines and WriteToFile then render
 * those moves with ToString.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TorteLin.External.Services.Hash;

namespace GalvaRix.HashExport
{
    public class CNextERP : BCBookKeepingExport
    {
        /// <summary>
        /// Keyed by each header's sKey. Line and tender rows are attached only when the key built
        /// from their own columns equals one of these keys; a duplicate header key makes
        /// Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, CInvoiceHeader> lstHeaders = new Dictionary<string, CInvoiceHeader>();

        /// <summary>
        /// sErrMsg collects the missing cash-account messages written by FillLines. An exception
        /// from any step is caught here and only sets the result to false, with no message added.
        /// </summary>
        public override bool Fill(ref string sErrMsg)
        {
            bool ret = true;
            try
            {
                // Both repositories are created only when null, so a second Fill call reuses the
                // ones from the first. The barcode repository is built with the Hebrew language
                // value.
                if (_BarcodesRepo == null)
                {
                    _BarcodesRepo = new CBarcodesRepo(_DBInterface, _Items, EldeTro.eLang_t.Heb, _iInvoiceItemId);
                }
                if (_AccKupa == null)
                {
                    _AccKupa = new CAccKupa(_DBInterface);
                }
                // LoadDataSets must run before FillLines, because FillLines reads only the headers
                // that LoadDataSets places in lstHeaders.
                ret = InitParams();
                if (ret == true)
                {
                    ret = LoadDataSets();
                }

                if (ret == true)
                {
                    ret = FillLines(ref sErrMsg);
                }

            }
            catch (Exception ex)
            {
                ret = false;
            }
            return ret;

        }

        /// <summary>
        /// Each entry of lstMoveInLines is cast to CNextERP_MoveInLine; an entry of another type
        /// makes the cast throw InvalidCastException.
        /// </summary>
        public override string[] FileLines()
        {
            CNextERP_MoveInLine rec = null;



            ArrayList alRet = new ArrayList();

            for (int i = 0; i < lstMoveInLines.Count; i++)
            {
                rec = (CNextERP_MoveInLine)lstMoveInLines[i];
                alRet.Add(rec.ToString());
            }

            return (string[])alRet.ToArray(typeof(string));
        }

        public override bool WriteToFile(string sDirPath)
        {
            bool ret = true;
            CNextERP_MoveInLine rec = null;

            if (!Directory.Exists(sDirPath))
            {
                try
                {
                    Directory.CreateDirectory(sDirPath);
                }
                catch
                {
                }
            }
            // This is checked again after the create attempt, so the fallback is used only when
            // the requested folder still does not exist.
            if (!Directory.Exists(sDirPath))
            {
                // If the requested folder cannot be created, the code falls back to a fixed local
                // folder. The file is then opened in that folder under its configured name.
                sDirPath = "C:\\Hash";

            }
            if (!Directory.Exists(sDirPath))
            {
                try
                {
                    Directory.CreateDirectory(sDirPath);
                }
                catch
                {
                }
            }
            try
            {
                string fileName = Path.Combine(sDirPath, _Params.sFileName);
                // The second argument true opens the file for appending, so running the export
                // twice adds the lines again after the existing ones. The encoding is looked up by
                // the name in _Params.sEncoding, and an unknown name throws, which the catch below
                // turns into false.
                using (StreamWriter writer = new StreamWriter(fileName, true, System.Text.Encoding.GetEncoding(_Params.sEncoding )))
                {
                    // ret does not change inside the loop, so every move is written unless
                    // WriteLine throws.
                    for (int i = 0; ret == true && i < lstMoveInLines.Count; i++)
                    {
                        rec = (CNextERP_MoveInLine)lstMoveInLines[i];
                        writer.WriteLine(rec.ToString());
                    }
                    writer.Flush();
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                ret = false;
            }

            return ret;
        }

 
        /// <summary>
        /// Builds moves from lstHeaders into lstMoveInLines. The result is bAccKlupaOK alone: it is
        /// false when a tender has no cash account or when any exception occurs. Income lines never
        /// change the result.
        /// </summary>
        protected override bool FillLines(ref string sErrMsg)
        {
            bool RetOK = true;
            bool bRetOkTender = true;
            bool bAccKlupaOK = true;

            int iCount = 0;
            string sHashClientId = "";
            short iInvoiceType;
            bool bNoVatClient;
            CNextERP_MoveInLine moveInLine;
            System.Collections.ArrayList alLines = new System.Collections.ArrayList();
            try
            {
                foreach (KeyValuePair<string, CInvoiceHeader> pair in lstHeaders)
                {
                    CInvoiceHeader hdr = pair.Value;
                    iCount++;

                    iInvoiceType = hdr.iInvoiceType;
                    sHashClientId = hdr.sHashClientId;
                    // A header with zero VAT counts as a no-VAT client. When the header has no
                    // client account, the matching default from _Params is used.
                    bNoVatClient = hdr.cVat == 0;
                    bool priceWithNoVat = hdr.bPriceWithNoVat;
                    if (sHashClientId.Length == 0)
                        sHashClientId = bNoVatClient ? _Params.sAccClient_NoNeedVat : _Params.sAccClient_MustVat;

                    bNoVatClient = hdr.cVat == 0;
                    priceWithNoVat = hdr.bPriceWithNoVat;
                    if (sHashClientId.Length == 0)
                        sHashClientId = bNoVatClient ? _Params.sAccClient_NoNeedVat : _Params.sAccClient_MustVat;


                    // income ledger and vat not by header, but each line separetly
                    short iInvoiceTypeCode = 0;
                    // Income moves are skipped for invoice type 1, so those headers produce only
                    // tender moves (code 79).
                    for (int i = 0; RetOK && (hdr.iInvoiceType != 1 && i < hdr.lstLines.Count); i++)
                    {
                        CInvoiceLine line = hdr.lstLines[i];
                        
                        // move type 81/82
                        if (iInvoiceType == 0 || (iInvoiceType == 3 && hdr.lstTenderLines.Count == 0))
                        {
                            iInvoiceTypeCode = 82;
                        }else
                            iInvoiceTypeCode = 81;

                        moveInLine = new CNextERP_MoveInLine(_Params);
                        moveInLine.iInvoiceType = iInvoiceType;
                        moveInLine.iInvoiceTypeCode = iInvoiceTypeCode;
                        moveInLine.iInvoiceId = hdr.iInvoiceId;
                        moveInLine.dtCreated = hdr.dtCreated;
                        moveInLine.dtValue = hdr.dtValue;
                        moveInLine.sClientName = hdr.sClientName;
                        moveInLine.sHashClientId = sHashClientId;
                        moveInLine.sID = hdr.sId;
                        moveInLine.cInvTotal = hdr.cAmountIncVat;
                        moveInLine.iTotalPayments = 1;


                        // ACCOUNT
                        int cnt = line.iItemInternalKey;
                        short iRefType = line.iRefType;
                        short iItemType = 0;
                        // Asks for the income account with item type 0. An empty answer falls back
                        // to the default income account for the client's VAT status.
                        moveInLine.sAcc = _BarcodesRepo.GetIncomeAcc(hdr.iItemId, hdr.iResItemId, hdr.iSalesSegment, iItemType, iRefType, cnt, bNoVatClient);

                        if (moveInLine.sAcc.Length == 0)
                        {
                            moveInLine.sAcc = bNoVatClient ? _Params.sAccIncome_NoNeedVat : _Params.sAccIncome_MustVat;
                        }

                        // The move amount includes VAT; for example, a line of 100 net and 17 VAT
                        // gives 117.
                        moveInLine.cAmount = line.cAmount_NoVat + line.cVat;
                        moveInLine.cVat = line.cVat;
                        moveInLine.iQty = line.iQty;

                        // Line numbers restart at 1 for each header's income lines.
                        moveInLine.iLineCount = (i + 1);

                        lstMoveInLines.Add((BCBookKeepingExport_MoveInLine)moveInLine);
                    }

                    // add lines
                    for (int kupanum = 0; bRetOkTender && bAccKlupaOK && kupanum < hdr.lstTenderLines.Count; kupanum++)
                    {
                        CTenderLine tender = hdr.lstTenderLines[kupanum];
                        if (iInvoiceType == 1)
                        {
                            // Type 1 invoices use code 79 for their tenders, and every other type
                            // uses 71.
                            iInvoiceTypeCode = 79;
                        }
                        else
                            iInvoiceTypeCode = 71;
                        moveInLine = new CNextERP_MoveInLine(_Params);
                        alLines.Add(moveInLine);
                        moveInLine.iInvoiceType = iInvoiceType;
                        moveInLine.iInvoiceTypeCode = iInvoiceTypeCode;
                        moveInLine.iInvoiceId = hdr.iInvoiceId;
                        moveInLine.dtCreated = hdr.dtCreated;
                        moveInLine.dtValue = hdr.dtValue;
                        moveInLine.sClientName = hdr.sClientName;
                        moveInLine.sHashClientId = sHashClientId;
                        moveInLine.sID = hdr.sId;
                        moveInLine.cInvTotal = hdr.cAmountIncVat;
                        moveInLine.iTotalPayments = 1;

                        // ACCOUNT
                        short iTenderId = tender.iTenderId;
                        short iSubType = 0;
                        short iInstallments = 1;
                        string[] paramList = null;
                        // For tender id 3 the first character of sDetails gives the sub-type,
                        // which falls back to 1 when it is not a digit or the text is empty. The
                        // ';'-separated details give the installment count at index 2 (1 when
                        // missing or unreadable) and a number at index 5. That number is cut to
                        // its last four characters; for example, "12345678" becomes "5678".
                        if (iTenderId == 3)
                        {
                            string s = tender.sDetails;
                            try
                            {
                                // tebel code for family type
                                iSubType = Convert.ToInt16(s.Substring(0,1));
                            }
                            catch { iSubType = 1; }

                            // tashlum/note
                            paramList = s.Split(Convert.ToChar(";")); // מבנה: סוג כרטיס; סוג עיסקה; מספר תשלומים; סכום תשלום ראשון; סיכום תשלום שוטף; מספר אישור אשראי
                            try
                            {
                                iInstallments = Convert.ToInt16(paramList[2]);
                            }
                            catch { }
                            try
                            {
                                moveInLine.sChekNo = paramList[5];
                                if (moveInLine.sChekNo.Length > 4)
                                    moveInLine.sChekNo = moveInLine.sChekNo.Substring(moveInLine.sChekNo.Length - 4);
                            }
                            catch { }
                        }
                        else if (iTenderId == 2)
                        {
                            try
                            {
                                paramList = tender.sDetails.Split(Convert.ToChar(";")); // מבנה: מספר צק; מספר סניף; מספר בנק; מספר חשבון; תאריך פרעון צק
                                moveInLine.sBankCode = paramList[1];
                                moveInLine.sBranchCode = paramList[2];
                                moveInLine.sChekNo = paramList[0];
                                moveInLine.sBankAcc = paramList[3];

                                try
                                {
                                    moveInLine.dtValue = Convert.ToDateTime(paramList[4]);

                                }
                                catch { }
                            }
                            catch { }
                        }

                        // Payment type + currency (+ card type) = Account
                        moveInLine.sAcc = _AccKupa.GetAccKupa(hdr.iItemId, hdr.iResItemId, iTenderId, tender.iCurrency, iSubType);
                        // The move is still added below with an empty account. The message holds
                        // the invoice id followed by a text chosen by tender id and by whether the
                        // currency is 0.
                        if (moveInLine.sAcc.Length == 0)
                        {
                            bAccKlupaOK = false;
                            string s1 = "";
                            switch (iTenderId)
                            {
                                case 1: s1 += "מזומן"; break;
                                case 2: s1 += "שיקים"; break;
                                case 3: s1 += "כ. אשראי"; break;
                                case 4: s1 += "העבר בנקאית"; break;
                                default: s1 += "סוג תשלום לא ידוע"; break;
                            }
                            if (tender.iCurrency == 0)
                                s1 += " שקלי";
                            else
                                s1 += " מטבע חוץ";
                            sErrMsg += moveInLine.iInvoiceId.ToString() + ": חשבון קופה אינו מוגדר\n" + s1;
                        }
 
                        // Index 3 of the details is the first payment and index 4 the monthly
                        // payment. If either is missing or not a number, the exception reaches the
                        // outer catch, and FillLines stops all remaining headers and returns
                        // false.
                        if (iTenderId == 3 && iInstallments > 1)
                        {
                            decimal cFirstPay = Convert.ToDecimal(paramList[3]);
                            decimal cMonthlyPay = Convert.ToDecimal(paramList[4]);
                            decimal amount = tender.cAmount;
                            DateTime dDueDate = hdr.dtCreated;
                            CNextERP_MoveInLine moveInLine2 = new CNextERP_MoveInLine(_Params);
                            // The template is copied before iTotalPayments is set, so only the
                            // first installment carries the count. Later copies set it to 0, which
                            // ToString writes as blank.
                            moveInLine2.Dup(moveInLine);
                            moveInLine.iTotalPayments = iInstallments;

                            moveInLine.cInvTotal = hdr.cAmountIncVat;
                            for (int i = 0; i < iInstallments; i++)      // monthly payments
                            {
                                if(i>0)
                                {
                                    moveInLine = new CNextERP_MoveInLine(_Params);
                                    moveInLine.Dup(moveInLine2);
                                    moveInLine.iTotalPayments = 0;
                                }
                                // The sign comes from the tender amount and the size from the
                                // details. For example, 3 installments with first 40 and monthly
                                // 30 on a tender of -100 give -40, -30 and -30, dated the creation
                                // date and one and two months after it.
                                decimal cLineAmount = (i == 0 ? cFirstPay : cMonthlyPay) * (amount < 0 ? -1 : 1);

                                moveInLine.cAmount = cLineAmount;
                                moveInLine.dtValue = dDueDate.AddMonths(i);
                                moveInLine.iLineCount = (i + 1);
                                lstMoveInLines.Add((BCBookKeepingExport_MoveInLine)moveInLine);
                            }
                        }
                        else
                        {
                            // A tender without installments is one move for its whole amount,
                            // numbered by its position among the header's tenders.
                            moveInLine.cAmount = tender.cAmount;
                            moveInLine.iLineCount = (kupanum + 1);
                            lstMoveInLines.Add((BCBookKeepingExport_MoveInLine)moveInLine);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                bAccKlupaOK = false;
            }
            return bAccKlupaOK;
        }

        /// <summary>
        /// Rebuilds lstHeaders from the three data views. Headers are loaded first because each
        /// line's Fill needs its header's price-without-VAT flag, invoice type and discount. Any
        /// conversion error or duplicate header key makes it return false, and headers already
        /// added stay in the dictionary.
        /// </summary>
        private bool LoadDataSets()
        {
            bool ret = true;
            CLstClients ClstClient = new CLstClients(_DBInterface);

            lstHeaders.Clear();
            try
            {

                System.Data.DataView dvHdr = _dvHeader;
                System.Data.DataView dvLines = _dvLines;
                System.Data.DataView dvTender = _dvTender;


                System.Data.DataRowView rec;
                for (int i = 0; i < dvHdr.Count; i++)
                {
                    rec = dvHdr[i];
                    CInvoiceHeader hdr = new CInvoiceHeader();
                    hdr.Fill(rec);

                    // Client name and client account are read only when the header has a client id
                    // above 0. Otherwise they stay empty, and FillLines then uses the default
                    // client account.
                    hdr.sClientName = hdr.iClientId > 0 ? rec["sClientName"].ToString() : "";
                    hdr.sHashClientId = hdr.iClientId > 0 ? rec["sHashClientId"].ToString() : "";
                    lstHeaders.Add(hdr.sKey, hdr);
                }

                short iItemId;
                for (int i = 0; i < dvLines.Count; i++)
                {
                    rec = dvLines[i];

                    iItemId = Convert.ToInt16(rec["iItemId"]);
                    int iInvKey = Convert.ToInt32(rec["iInvoiceInternalKey"]);
                    short iInvoiceType = Convert.ToInt16(rec["iInvoiceType"]);

                    // For example, item 5, type 0 and internal key 1234 give "5~0~1234". Rows
                    // whose key matches no header are ignored.
                    string sKey = iItemId.ToString() + "~" + iInvoiceType.ToString() + "~" + iInvKey.ToString();

                    if (lstHeaders.ContainsKey(sKey))
                    {
                        CInvoiceHeader hdr = lstHeaders[sKey];
                        CInvoiceLine line = new CInvoiceLine();

                        // The header's price-without-VAT flag, invoice type and document discount
                        // are passed so that the line can be filled with them.
                        line.Fill(rec, hdr.bPriceWithNoVat, hdr.iInvoiceType, hdr.cDocDiscountPercent);

                        hdr.lstLines.Add(line);
                    }
                }
                for (int i = 0; i < dvTender.Count; i++)
                {
                    rec = dvTender[i];

                    iItemId = Convert.ToInt16(rec["iItemId"]);
                    int iInvKey = Convert.ToInt32(rec["iInvoiceInternalKey"]);
                    short iInvoiceType = Convert.ToInt16(rec["iInvoiceType"]);

                    string sKey = iItemId.ToString() + "~" + iInvoiceType.ToString() + "~" + iInvKey.ToString();

                    if (lstHeaders.ContainsKey(sKey))
                    {
                        CInvoiceHeader hdr = lstHeaders[sKey];
                        CTenderLine tender = new CTenderLine();

                        // Tender rows attach to their header in the order the view returns them,
                        // which sets their line numbers in FillLines.
                        tender.Fill(rec);

                        hdr.lstTenderLines.Add(tender);
                    }
                }
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

    }
}
