/*
 * Turns invoice headers, their item lines and their tenders into double-entry move lines for an
 * accounting import, then renders them as text lines. Fill sets up the barcode and cash-register
 * account lookups, runs InitParams and then FillLines, which appends CZoom_MoveInLine objects to
 * the inherited lstMoveInLines. For each header, FillLines filters the shared _dvLines and
 * _dvTender views to that invoice and works out how currencies are handled. It then emits income,
 * VAT, client and tender moves and reconciles their rounding. FileLines and WriteToFile only
 * render the filled list through each line's ToString, so Fill must run first.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace GalvaRix.HashExport
{
    /// <summary>
    /// Export target that fills lstMoveInLines with CZoom_MoveInLine entries. The shared state it
    /// reads (_dvHeader, _dvLines, _dvTender, _Params, _DBInterface, _Items, _iInvoiceItemId) is
    /// inherited from the base class.
    /// </summary>
    public class CZoom : BCBookKeepingExport
    {
        #region IBookkeepingExportBase

        /// <summary>
        /// Returns false when InitParams fails, when FillLines reports a problem, or when any
        /// exception is thrown. On an exception sErrMsg is left as it was, so callers only get a
        /// message from FillLines' own checks.
        /// </summary>
        public override bool Fill(ref string sErrMsg)
        {
            bool bRetVal = true;

            try
            {
                // Both lookups are created once and kept across calls, so a later Fill reuses them
                // instead of building new ones. The barcode lookup is built with the Heb language
                // value and the invoice item id.
                if (_BarcodesRepo == null)
                {
                    _BarcodesRepo = new CBarcodesRepo(_DBInterface, _Items, EldeTro.eLang_t.Heb, _iInvoiceItemId);
                }

                if (_AccKupa == null)
                {
                    _AccKupa = new CAccKupa(_DBInterface);
                }

                // FillLines runs only if parameter setup succeeded, because it reads _Params
                // throughout.
                bRetVal = InitParams();

                if (bRetVal == true)
                {
                    bRetVal = FillLines(ref sErrMsg);
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from InitParams or from creating the lookups, makes
                // Fill return false.
                bRetVal = false;
            }

            return bRetVal;
        }

        /// <summary>
        /// Renders each collected move line through its ToString in list order. This gives the same
        /// text WriteToFile writes, but without touching disk; an empty list yields an empty array.
        /// </summary>
        public override string[] FileLines()
        {
            CZoom_MoveInLine ml;
            ArrayList lst = new ArrayList();

            for (int i=0; i < lstMoveInLines.Count;i++)
            {
                ml = (CZoom_MoveInLine)this.lstMoveInLines[i];
                lst.Add(ml.ToString());
            }

            return (string[])lst.ToArray(typeof(string));
        }

        /// <summary>
        /// Appends every move line to a file named LOADFNC inside sDirPath, creating the directory
        /// if needed. If the directory still does not exist after that attempt, the path falls back
        /// to C:\Hash, which is also created if missing. Returns false only if opening or writing
        /// the file throws.
        /// </summary>
        public override bool WriteToFile(string sDirPath)
        {
            bool bRetVal = true;
            CZoom_MoveInLine zoom_MoveInLine = null;

            // Creation errors are swallowed here; the existence check that follows decides whether
            // to fall back.
            if (Directory.Exists(sDirPath) == false)
            {
                try
                {
                    Directory.CreateDirectory(sDirPath);
                }
                catch { }
            }

            if (Directory.Exists(sDirPath) == false)
            {
                sDirPath = @"C:\Hash";
            }
            if (Directory.Exists(sDirPath) == false)
            {
                try
                {
                    Directory.CreateDirectory(sDirPath);
                }
                catch { }
            }

            // The file name has no extension and is joined to the directory with a backslash.
            string sFileName = sDirPath + @"\LOADFNC";
            try
            {
                // The second argument true opens the file in append mode, so repeated exports add
                // to an existing LOADFNC instead of replacing it. Lines are encoded with the
                // ISO-8859-8-I Hebrew code page.
                using (System.IO.StreamWriter sw = new StreamWriter(sFileName, true, Encoding.GetEncoding("ISO-8859-8-I")))
                {
                    for (int i = 0; bRetVal && i < lstMoveInLines.Count; i++)
                    {
                        zoom_MoveInLine = (CZoom_MoveInLine)this.lstMoveInLines[i];
                        sw.WriteLine(zoom_MoveInLine.ToString());
                    }

                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception e)
            {
                bRetVal = false;
            }
            return bRetVal;
        }

        #endregion IBookkeepingExportBase


        //return false if errors occur such no cash register accound defined that error must be treated before export
        protected override bool FillLines(ref string sErrMsg)
        {
            // Walks _dvHeader in order and appends each invoice's moves directly to
            // lstMoveInLines. Each invoice gets one income move per item line, an optional VAT
            // move for the summed duty, a client move against income, one or more moves per
            // tender, and a client move against the tenders. Work stops at the first header that
            // fails: a missing profit center returns at once, and a missing cash-register account
            // ends the loop after that tender. Moves already appended, for earlier headers and for
            // earlier lines of the failing one, stay in the list.
            bool bRetVal = true;
            bool _bIsCreditDoc, bClientNoVat;
            DataRowView rv, hv, tv;

            short iInvoiceType;

            int iCount_ILines, iCount_ITenders;

            decimal cDutyAmountTotal = 0.0M;
            string sClientAcc = "";
            string sClientIncomeAcc = "";
            string sTenderAcc = "";
            decimal cLineAmount = 0.0M;
            decimal cMaxIncomeAmount = 0.0M;

            decimal cTenderAmount = 0.0M;

            CZoom_MoveInLine ml = null;
            // lstIncomeLines and lstTenderLines hold references to the same objects added to
            // lstMoveInLines. This lets the rounding passes later adjust the current invoice's
            // moves in place.
            ArrayList lstIncomeLines = new ArrayList();
            ArrayList lstTenderLines = new ArrayList();
            CZoom_MoveInLine VATLine = null;
            CZoom_MoveInLine DutyLine = null;

            bool bMix = false;

            int iMoves = 0;

            try
            {

                int iCount = _dvHeader.Count;

                // The loop condition checks bRetVal, so a tender account error stops processing of
                // further headers.
                for (int i = 0; bRetVal && i < _dvHeader.Count; i++)
                {
                    // Per-invoice state is reset here. iMoves restarts, so iLineIndex numbers each
                    // invoice's moves from 1.
                    sTenderAcc = "";
                    cLineAmount = 0;
                    bMix = false;
                    lstIncomeLines.Clear();
                    lstTenderLines.Clear();
                    VATLine = null;
                    DutyLine = null;
                    iMoves = 0;
                    hv = _dvHeader[i];

                    iInvoiceType = Convert.ToInt16(hv["iInvoiceType"]);
                    // Only InvoiceCredit documents flip the debit and credit sides and negate
                    // tender amounts below.
                    _bIsCreditDoc = (iInvoiceType == (Int16)EldeTro.eInvoiceType_t.InvoiceCredit );

                    // For receipts the VAT-free flag is read from the header's bClientNoVat
                    // column. For every other type, a header cVat of zero marks the client as not
                    // needing VAT.
                    bool bNoVatDoc = iInvoiceType == (Int16)EldeTro.eInvoiceType_t.Reciept;

                    iCount_ILines = Convert.ToInt32(hv["iCount_ILines"]);
                    iCount_ITenders = Convert.ToInt32(hv["iCount_ITender"]);

                    sClientAcc = hv["sHashClientId"].ToString();
                    if (bNoVatDoc == false)
                    {
                        bClientNoVat = Convert.ToDecimal(hv["cVat"]) == 0;
                    }
                    else
                    {
                        bClientNoVat = Convert.ToBoolean(hv["bClientNoVat"]);
                    }


                    // An empty sHashClientId falls back to one of two generic client accounts,
                    // chosen by the VAT-free flag.
                    if (sClientAcc.Length < 1)
                    {
                        sClientAcc = bClientNoVat ? _Params.sAccClient_NoNeedVat : _Params.sAccClient_MustVat;
                    }

                    // The same filter is applied to both the line view and the tender view. It
                    // limits them to the current invoice by iInvoiceInternalKey, to document types
                    // below 6 and to the configured iHPIndex; when bIgnoreReciepts is set it also
                    // excludes type 1. Setting RowFilter changes the shared views, so every later
                    // read of _dvLines and _dvTender in this iteration sees only this invoice.
                    string sFilter = "iInvoiceType < 6 and iHPIndex = " + _Params.iHPIndex.ToString()+   
                        ( _Params.bIgnoreReciepts ? " and iInvoiceType <> 1" :  "")
                        + " and iInvoiceInternalKey = " + hv["iInvoiceInternalKey"].ToString();
                    _dvLines.RowFilter = sFilter;

                    cDutyAmountTotal = 0.0M;
                    Int16 iCurrency = 0;
                    decimal cExchangeRate = 1.0M;
                    // iCurrency becomes the first nonzero currency among the item lines, and
                    // cExchangeRate the rate of that row. It stays 0, with rate 1, when no row is
                    // foreign.
                    for (int j = 0; iCurrency == 0 && j < _dvLines.Count; j++)
                    {
                        rv = _dvLines[j];
                        iCurrency = Convert.ToInt16(rv["iCurrency"]);
                        if (iCurrency > 0)
                        {
                            cExchangeRate = Convert.ToDecimal(rv["cExchangeRate"]);
                        }
                    }

                    _dvTender.RowFilter = sFilter;


                    // The tender view is searched only when the lines gave no foreign currency, so
                    // a foreign line takes priority over a foreign tender.
                    if (iCurrency == 0)
                    {
                        for (int j = 0; iCurrency == 0 && j < _dvTender.Count; j++)
                        {
                            tv = _dvTender[j];
                            iCurrency = Convert.ToInt16(tv["iCurrency"]);
                            if (iCurrency > 0)
                            {
                                cExchangeRate = Convert.ToDecimal(tv["cExchangeRate"]);
                            }
                        }
                    }

                    // bLinesMixed and bTendersMixed record whether any row differs in currency
                    // from the first row of its view. The iFirst...Currency values stay -1 when
                    // the view is empty.
                    bool bLinesMixed = false;
                    bool bTendersMixed = false;
                    bMix = false;

                    Int16 iFirstLineCurrency = -1;

                    if (_dvLines.Count > 0)
                    {
                        rv = _dvLines[0];
                        iFirstLineCurrency = Convert.ToInt16(rv["iCurrency"]);
                        for (int j = 0; bLinesMixed == false && j < _dvLines.Count; j++)
                        {
                            rv = _dvLines[j];
                            if (iFirstLineCurrency != Convert.ToInt16(rv["iCurrency"]))
                            {
                                bLinesMixed = true;
                            }
                        }
                    }

                    Int16 iFirstTenderCurrency = -1;

                    if (_dvTender.Count > 0)
                    {
                        tv = _dvTender[0];
                        iFirstTenderCurrency = Convert.ToInt16(tv["iCurrency"]);
                        for (int j = 0; bTendersMixed == false && j < _dvTender.Count; j++)
                        {
                            tv = _dvTender[j];
                            if (iFirstTenderCurrency != Convert.ToInt16(tv["iCurrency"]))
                            {
                                bTendersMixed = true;
                            }
                        }
                    }

                    // bMix means the invoice is not posted in one currency. With both lines and
                    // tenders, it is true if either side is mixed or their first currencies
                    // differ, e.g. lines in 0 and tenders in 2. With lines only it follows
                    // bLinesMixed, and with no lines it stays false.
                    if (_dvLines.Count > 0 && _dvTender.Count > 0)
                    {
                        if (bLinesMixed || bTendersMixed)
                        {
                            bMix = true;
                        }
                        else
                        {
                            bMix = iFirstLineCurrency != iFirstTenderCurrency ? true : false;
                        }
                    }
                    else if (_dvLines.Count > 0)
                    {
                        bMix = bLinesMixed;
                    }


                    // Builds one income move per item line. Its side is Credit, or Debit for a
                    // credit invoice, and its opposite account is the client account.
                    for (int j = 0; j < _dvLines.Count; j++)
                    {
                        rv = _dvLines[j];

                        ml = new CZoom_MoveInLine(_Params);
                        lstIncomeLines.Add(ml);

                        // The move type depends only on credit-versus-invoice and the VAT-free
                        // flag, so receipts are typed as ordinary invoices here.
                        ml.sMoveType = _Params.Get_MoveType(_bIsCreditDoc ? EldeTro.eInvoiceType_t.InvoiceCredit : EldeTro.eInvoiceType_t.Invoice, bClientNoVat);

                        ml.iInvoiceId = Convert.ToInt32(hv["iInvoiceId"]);
                        ml.iLineIndex = ++iMoves;

                        // sRef1 is the invoice number and sRef2 the order number for income, VAT
                        // and client moves; tender moves fill their own sRef2.
                        ml.sRef1 = ml.iInvoiceId.ToString();
                        ml.sRef2 = Convert.ToInt32(hv["iOrderId"]).ToString();

                        // bTreatdtValueAsdtDoc makes both the document date and the value date
                        // come from the header dtValue; otherwise both use dtCreated.
                        if ( _Params.bTreatdtValueAsdtDoc)
                        {
                            ml.dtCreated = Convert.ToDateTime(hv["dtValue"]);
                            ml.dtValue = Convert.ToDateTime(hv["dtValue"]);
                        }
                        else
                        {
                            ml.dtCreated = Convert.ToDateTime(hv["dtCreated"]);
                            ml.dtValue = Convert.ToDateTime(hv["dtCreated"]);
                        }

                        int iSubItemId = Convert.ToInt32(rv["iItemInternalKey"]);
                        short iRefType = Convert.ToInt16(rv["iRefType"]);
                        short iRefRoomId = Convert.ToInt16(rv["iRefRoomId"]);

                        // The income account comes from the barcode lookup by item, reservation
                        // item, sales segment, room, reference type and sub-item. An empty result
                        // falls back to a generic income account picked by the VAT-free flag.
                        ml.sAcc = _BarcodesRepo.GetIncomeAcc(Convert.ToInt16(rv["iItemId"]), Convert.ToInt16(rv["iResItemId"]),
                                                    Convert.ToInt16(hv["iSalesSegment"]), iRefRoomId,
                                                    iRefType, iSubItemId, bClientNoVat);

                        if (ml.sAcc.Length == 0)
                        {
                            ml.sAcc = bClientNoVat ? _Params.sAccIncome_NoNeedVat : _Params.sAccIncome_MustVat;
                        }

                        ml.sAccOposit = sClientAcc;

                        ml.iCurrency = Convert.ToInt16(rv["iCurrency"]);
                        // cAmount starts as the net amount rounded to 4 places, and a line cVat of
                        // 100 zeroes it so the whole gross amount goes to duty. Duty is gross
                        // minus the net just set: cLineAmount 117 with cLineAmount_NoVat 100 gives
                        // cDuty 17, while cVat 100 with gross 50 gives cDuty 50.
                        ml.cAmount = Math.Round(Convert.ToDecimal(rv["cLineAmount_NoVat"]), 4);

                        if (Convert.ToDecimal(rv["cVat"]) == 100)
                        {
                            ml.cAmount = 0;
                        }

                        decimal cDuty = Math.Round(Convert.ToDecimal(rv["cLineAmount"]), 4) - ml.cAmount;

                        // Under bMix, every foreign line is converted to local currency 0 using
                        // its own rate, for both net and duty. For example, net 100 at rate 3.5
                        // becomes 350 and duty 17 becomes 59.5; local lines pass through
                        // unchanged.
                        if (bMix)
                        {
                            if (ml.iCurrency != 0)
                            {
                                ml.iCurrency = 0;
                                ml.cAmount = Convert.ToDecimal(rv["cLineAmount_NoVat"]) * Convert.ToDecimal(rv["cExchangeRate"]);
                                ml.cAmount = Math.Round(ml.cAmount, 4);

                                cDuty = cDuty * Convert.ToDecimal(rv["cExchangeRate"]);
                                cDuty = Math.Round(cDuty, 4);
                            }
                        }
                        else
                        {
                            // Without mixing, a foreign line keeps its original amount in
                            // cAmountForiegn, and cAmount becomes the local value, e.g. 100 at
                            // rate 3.5 gives 350. A zero rate is replaced by 1, so the conversion
                            // never zeroes the amount.
                            if (ml.iCurrency > 0)
                            {

                                ml.iCurrencyForiegn = ml.iCurrency;
                                ml.cAmountForiegn = ml.cAmount;


                                ml.cExchangeRate = Convert.ToDecimal(rv["cExchangeRate"]);
                                if (ml.cExchangeRate == 0)
                                {
                                    ml.cExchangeRate = 1.0M;
                                }

                                ml.cAmount = ml.cAmountForiegn * ml.cExchangeRate;
                                ml.cAmount = Math.Round(ml.cAmount, 4);
                            }
                            else if (iCurrency > 0)
                            {
                                // A local line on an invoice whose document currency is foreign
                                // takes the document currency and rate. Its foreign amount is
                                // derived by division, e.g. 350 at rate 3.5 gives 100. A zero rate
                                // is replaced by 1 first, so the division cannot fail.
                                ml.iCurrencyForiegn = iCurrency;

                                ml.cExchangeRate = cExchangeRate;
                                if (ml.cExchangeRate == 0)
                                {
                                    ml.cExchangeRate = 1.0M;
                                }

                                ml.cAmountForiegn = ml.cAmount / ml.cExchangeRate;
                                ml.cAmountForiegn = Math.Round(ml.cAmountForiegn, 4);
                            }

                            // Duty is converted only for lines still marked foreign; local lines
                            // already hold local duty.
                            if (ml.iCurrency > 0)
                            {
                                cDuty = cDuty * ml.cExchangeRate;
                                cDuty = Math.Round(cDuty, 4);
                            }
                        }



                        // After the branches above, cDutyAmountTotal is always in local-currency
                        // units, because foreign duty was multiplied by its rate.
                        cDutyAmountTotal += cDuty;

                        // cMaxIncomeAmount stays 0 in this method, so any line with a positive
                        // amount replaces the previous pick. sClientIncomeAcc therefore ends as
                        // the account of the last positive-amount line and becomes the opposite
                        // account of the client move below.
                        if (ml.cAmount > cMaxIncomeAmount)
                        {
                            sClientIncomeAcc = ml.sAcc;
                            cLineAmount = ml.cAmount;
                        }

                        ml.eDeditCredit = _bIsCreditDoc ? eDeditCredit_t.Debit : eDeditCredit_t.Credit;
                        ml.sRemark = hv["sClientName"].ToString();
                        ml.sDetails = rv["sLineDesc"].ToString();
                        ml.iQty = Convert.ToInt16(rv["iQty"]);

                        // Reference types 7 and 8 are folded into 1 and 2 before the profit-center
                        // lookup, so the branches below see only the folded values.
                        iRefType = Convert.ToInt16(rv["iRefType"]);
                        if (iRefType == 7)
                        {
                            iRefType = 1;
                        }
                        if (iRefType == 8)
                        {
                            iRefType = 2;
                        }

                        // For type 2 with a positive parent sub-item, the profit center is looked
                        // up under the parent room's sub-item and room instead of the line's own.
                        if (iRefType == 2 && Convert.ToInt32(rv["iParentRoom_SubItemId"]) > 0)
                        {
                            iSubItemId = Convert.ToInt32(rv["iParentRoom_SubItemId"]);
                            iRefRoomId = Convert.ToInt16(rv["iParentRoom_RoomId"]);

                            ml.sProfitCenter = _BarcodesRepo.GetProfitCenter(_iInvoiceItemId, Convert.ToInt16(rv["iResItemId"]), Convert.ToInt16(hv["iSalesSegment"]), iRefRoomId,
                                                        iRefType, iSubItemId);
                        }
                        else
                        {
                            iSubItemId = Convert.ToInt32(rv["iItemInternalKey"]);
                            iRefRoomId = Convert.ToInt16(rv["iRefRoomId"]);

                            ml.sProfitCenter = _BarcodesRepo.GetProfitCenter(_iInvoiceItemId, Convert.ToInt16(rv["iResItemId"]), Convert.ToInt16(hv["iSalesSegment"]), iRefRoomId,
                                                        iRefType, iSubItemId);
                        }

                        
                        // When profit centers are required and none was found, the invoice header
                        // is reloaded by internal key with Accepted status to get its order id.
                        // Any failure reading it leaves the order id at 0, which skips this step.
                        if (_Params.bMustUseProfitCenter && ml.sProfitCenter.Length == 0)
                        {
                            DataSet dsHeader = _DBInterface.dsInvoiceHeader(_iInvoiceItemId, Convert.ToInt32(hv["iInvoiceInternalKey"])
                            , Convert.ToInt32(hv["iInvoiceInternalKey"])
                            , (Int16)EldeTro.eInvoiceStatus_t.Accepted);

                            int iOrderId = 0;
                            try
                            {
                                iOrderId = Convert.ToInt32(dsHeader.Tables[0].Rows[0]["iOrderId"]);
                            }
                            catch
                            {
                                iOrderId = 0;
                            }

                            if (iOrderId > 0)
                            {

                                // The order's non-canceled reservation lines are scanned for their
                                // smallest and largest sub-item and room ids, with 0 meaning not
                                // yet set. If a single sub-item and a single room cover every row,
                                // e.g. sub-item 12 and room 4 throughout, that pair is looked up
                                // with RoomId_1 as the reference type.
                                DataSet dsLines = _DBInterface.dsResLines(Convert.ToInt16(rv["iResItemId"]), iOrderId, (short)(RalteRia.Data.eResLineStatus.Line_Not_Canceled));
                                int iMax = 0;
                                int iMin = 0;
                                Int16 iRoomIdMax = 0;
                                Int16 iRoomIdMin = 0;

                                foreach (DataRow dr in dsLines.Tables[0].Rows)
                                {
                                    if (iMax == 0 || iMax < Convert.ToInt32(dr["iSubItemId"]))
                                    {
                                        iMax = Convert.ToInt32(dr["iSubItemId"]);
                                    }
                                    if (iMin == 0 || iMin > Convert.ToInt32(dr["iSubItemId"]))
                                    {
                                        iMin = Convert.ToInt32(dr["iSubItemId"]);
                                    }

                                    if (iRoomIdMax == 0 || iRoomIdMax < Convert.ToInt16(dr["iRoomId"]))
                                    {
                                        iRoomIdMax = Convert.ToInt16(dr["iRoomId"]);
                                    }
                                    if (iRoomIdMin == 0 || iRoomIdMin > Convert.ToInt16(dr["iRoomId"]))
                                    {
                                        iRoomIdMin = Convert.ToInt16(dr["iRoomId"]);
                                    }
                                }

                                if (iMax > 0 && iMax == iMin && iRoomIdMax == iRoomIdMin)
                                {
                                    ml.sProfitCenter = _BarcodesRepo.GetProfitCenter(_iInvoiceItemId, Convert.ToInt16(rv["iResItemId"]), Convert.ToInt16(rv["iSalesSegment"]), iRoomIdMax,
                                                            (short)EldeTro.eItemType_t.RoomId_1, iMax);
                                }
                            }
                        }

                        // The last attempt uses the line's own item key and the line's
                        // iSalesSegment column instead of the header's. A conversion failure sets
                        // the sub-item to 0.
                        if (_Params.bMustUseProfitCenter && ml.sProfitCenter.Length == 0)
                        {
                            try
                            {
                                iSubItemId = Convert.ToInt32(rv["iItemInternalKey"]);
                            }
                            catch
                            {
                                iSubItemId = 0;
                            }
                            ml.sProfitCenter = _BarcodesRepo.GetProfitCenter(_iInvoiceItemId, Convert.ToInt16(rv["iResItemId"]), Convert.ToInt16(rv["iSalesSegment"]), iRefRoomId,
                                                        iRefType, iSubItemId);

                            // If every attempt failed, a message naming the invoice is appended to
                            // sErrMsg, with the extra, sub-item or room description where one is
                            // found. The method then returns false at once; the current move is
                            // not added, and the remaining lines and headers are not processed.
                            if (_Params.bMustUseProfitCenter && ml.sProfitCenter.Length == 0)
                            {
                                bRetVal = false;

                                string sMSG = "מרכז רווח -  אינו מוגדר";
                                sMSG += "\nמספר חשבונית: " + hv["iInvoiceId"].ToString();

                                string sDesc = "";
                                if (iRefType == 2)
                                {
                                    try
                                    {
                                        // A lookup that throws here leaves sDesc empty, and the
                                        // message is built without it.
                                        sDesc = _Items[Convert.ToInt16(rv["iResItemId"])].Extras.GetExtraBy_iExtraId(iSubItemId).sDesc;
                                    }
                                    catch { }
                                    if (sDesc.Length > 0)
                                    {
                                        sMSG += "\n" + sDesc;
                                    }
                                }
                                else if (iRefType == 1)
                                {
                                    sDesc = _Items[Convert.ToInt16(rv["iResItemId"])].SubItems.GetSI(iSubItemId).sDesc;
                                    if (sDesc == null)
                                    {
                                        sDesc = "";
                                    }
                                    if (sDesc.Length > 0)
                                    {
                                        sMSG += "\n" + sDesc;
                                    }

                                    if (iRefRoomId > 0)
                                    {
                                        try
                                        {
                                            sDesc = _Items[Convert.ToInt16(rv["iResItemId"])].Rooms[iRefRoomId].sRoomName;
                                        }
                                        catch { }
                                        if (sDesc.Length > 0)
                                        {
                                            sMSG += " - " + sDesc;
                                        }
                                    }
                                }



                                sErrMsg += sMSG;
                                return bRetVal;
                            }
                        }

                        // The move is added to the output and stays referenced from lstIncomeLines
                        // for the rounding pass.
                        lstMoveInLines.Add(ml);

                        //find first foreign cuurency
                        if (VATLine == null && ml.iCurrency > 0)
                        {
                            VATLine = ml;
                        }

                    }

                    // A single VAT move for the summed duty is added only when the duty is
                    // positive and the header reports item lines. A zero or negative total
                    // produces no VAT move, and DutyLine stays null.
                    if (bRetVal && cDutyAmountTotal > 0 && iCount_ILines > 0)
                    {

                        ml = new CZoom_MoveInLine(_Params);

                        ml.iInvoiceId = Convert.ToInt32(hv["iInvoiceId"]);
                        ml.iLineIndex = ++iMoves;

                        ml.sRef1 = ml.iInvoiceId.ToString();
                        ml.sRef2 = Convert.ToInt32(hv["iOrderId"]).ToString();

                        if (_Params.bTreatdtValueAsdtDoc)
                        {
                            ml.dtCreated = Convert.ToDateTime(hv["dtValue"]);
                            ml.dtValue = Convert.ToDateTime(hv["dtValue"]);
                        }
                        else
                        {
                            ml.dtCreated = Convert.ToDateTime(hv["dtCreated"]);
                            ml.dtValue = Convert.ToDateTime(hv["dtCreated"]);
                        }

                        // The VAT move posts to the configured VAT account against the client, on
                        // the same side as the income moves.
                        ml.sAcc = _Params.sAccVat;
                        ml.sAccOposit = sClientAcc;
                        // The VAT move's currency follows the header, but bMix forces it to local
                        // 0. A local header borrows currency and rate from VATLine, the first
                        // foreign income move, while a foreign header uses the header rate. In
                        // both cases the foreign amount is duty divided by the rate, e.g. 59.5 at
                        // 3.5 gives 17.
                        ml.iCurrency = Convert.ToInt16(hv["iCurrency"]);
                        ml.cAmount = cDutyAmountTotal;

                        if (bMix)
                        {
                            ml.iCurrency = 0;
                        }
                        else if (ml.iCurrency == 0 && VATLine != null && VATLine.iCurrency > 0)
                        {
                            ml.iCurrency = VATLine.iCurrency;
                            ml.cExchangeRate = VATLine.cExchangeRate;

                            if (ml.cExchangeRate == 0)
                            {
                                ml.cExchangeRate = 1.0M;
                            }

                            ml.cAmountForiegn = ml.cAmount / ml.cExchangeRate;
                            ml.cAmountForiegn = Math.Round(ml.cAmountForiegn, 4);
                        }
                        else  if (ml.iCurrency > 0)
                        {
                            ml.cExchangeRate = Convert.ToDecimal(hv["cExchangeRate"]);
                            if (ml.cExchangeRate == 0)
                            {
                                ml.cExchangeRate = 1.0M;
                            }

                            ml.cAmountForiegn = ml.cAmount / ml.cExchangeRate;
                            ml.cAmountForiegn = Math.Round(ml.cAmountForiegn, 4);
                        }

                        ml.eDeditCredit = _bIsCreditDoc ? eDeditCredit_t.Debit : eDeditCredit_t.Credit;
                        ml.sRemark = hv["sClientName"].ToString();


                        lstMoveInLines.Add(ml);
                        DutyLine = ml;
                    }


                    cTenderAmount = 0.0M;

                    //client against income
                    if (bRetVal && iCount_ILines > 0)
                    {
                        // The client move against income carries the header's total cAmount,
                        // opposite sClientIncomeAcc. It is Debit for invoices and Credit for
                        // credit invoices.
                        ml = new CZoom_MoveInLine(_Params);

                        ml.iInvoiceId = Convert.ToInt32(hv["iInvoiceId"]);
                        ml.iLineIndex = ++iMoves;

                        ml.sRef1 = ml.iInvoiceId.ToString();
                        ml.sRef2 = Convert.ToInt32(hv["iOrderId"]).ToString();

                        if (_Params.bTreatdtValueAsdtDoc)
                        {
                            ml.dtCreated = Convert.ToDateTime(hv["dtValue"]);
                            ml.dtValue = Convert.ToDateTime(hv["dtValue"]);
                        }
                        else
                        {
                            ml.dtCreated = Convert.ToDateTime(hv["dtCreated"]);
                            ml.dtValue = Convert.ToDateTime(hv["dtCreated"]);
                        }

                        ml.sAcc = sClientAcc;

                        ml.iCurrency = Convert.ToInt16(hv["iCurrency"]);
                        ml.cAmount = Convert.ToDecimal(hv["cAmount"]);

                        // Currency handling matches the VAT move, except that a local header takes
                        // the document currency and rate found earlier from the lines or tenders.
                        if (bMix)
                        {
                            ml.iCurrency = 0;
                        }
                        else if (ml.iCurrency == 0 && iCurrency > 0)
                        {
                            ml.iCurrency = iCurrency;
                            ml.cExchangeRate = cExchangeRate; 
                            if (ml.cExchangeRate == 0)
                            {
                                ml.cExchangeRate = 1.0M;
                            }
                            ml.cAmountForiegn = ml.cAmount / ml.cExchangeRate;
                            ml.cAmountForiegn = Math.Round(ml.cAmountForiegn, 4);
                        }
                        else if (ml.iCurrency > 0)
                        {
                            ml.cExchangeRate = Convert.ToDecimal(hv["cExchangeRate"]);
                            if (ml.cExchangeRate == 0)
                            {
                                ml.cExchangeRate = 1.0M;
                            }

                            ml.cAmountForiegn = ml.cAmount / ml.cExchangeRate;
                            ml.cAmountForiegn = Math.Round(ml.cAmountForiegn, 4);
                        }


                        ml.sAccOposit = sClientIncomeAcc;

                        ml.eDeditCredit = _bIsCreditDoc ? eDeditCredit_t.Credit : eDeditCredit_t.Debit;
                        ml.sRemark = ml.sDetails = hv["sClientName"].ToString();

                        lstMoveInLines.Add(ml);

                        decimal cSum, cDutySameSide, cDutyOtherSide;
                        // Income moves are rounded to 2 places, then the client amount is compared
                        // with their sum, adjusted for the VAT move's amount by its side. A gap
                        // under 1 is absorbed by the client move: lines of 33.33, 33.33 and 33.33
                        // with no VAT sum to 99.99, so a client amount of 100.00 becomes 99.99.
                        // Larger gaps are left as they are.
                        for (int z1 = 0; z1 < lstIncomeLines.Count; z1++)
                        {
                            ((CZoom_MoveInLine)lstIncomeLines[z1]).cAmountForiegn = Math.Round(((CZoom_MoveInLine)lstIncomeLines[z1]).cAmountForiegn, 2);
                            ((CZoom_MoveInLine)lstIncomeLines[z1]).cAmount = Math.Round(((CZoom_MoveInLine)lstIncomeLines[z1]).cAmount, 2);
                        }

                        cSum = 0;
                        for (int z1 = 0; z1 < lstIncomeLines.Count; z1++)
                        {
                            cSum += ((CZoom_MoveInLine)lstIncomeLines[z1]).cAmountForiegn;
                        }

                        // For an ordinary invoice the client move is Debit and the VAT move
                        // Credit. VAT therefore counts on the other side, and the target becomes
                        // income sum plus VAT.
                        cDutySameSide = DutyLine == null ? 0 : (ml.eDeditCredit == DutyLine.eDeditCredit ? DutyLine.cAmountForiegn : 0);
                        cDutyOtherSide = DutyLine == null ? 0 : (ml.eDeditCredit != DutyLine.eDeditCredit ? DutyLine.cAmountForiegn : 0);

                        if (ml.cAmountForiegn + cDutySameSide != cSum + cDutyOtherSide)
                        {
                            if (Math.Abs(ml.cAmountForiegn + cDutySameSide - (cSum + cDutyOtherSide)) < 1.0M)
                            {
                                ml.cAmountForiegn = cSum + cDutyOtherSide - cDutySameSide;
                            }
                        }

                        // The same balancing is repeated for the local amounts.
                        cSum = 0;
                        for (int z1 = 0; z1 < lstIncomeLines.Count; z1++)
                        {
                            cSum += ((CZoom_MoveInLine)lstIncomeLines[z1]).cAmount;
                        }

                        cDutySameSide = DutyLine == null ? 0 : (ml.eDeditCredit == DutyLine.eDeditCredit ? DutyLine.cAmount : 0);
                        cDutyOtherSide = DutyLine == null ? 0 : (ml.eDeditCredit != DutyLine.eDeditCredit ? DutyLine.cAmount : 0);

                        if (ml.cAmount + cDutySameSide != cSum + cDutyOtherSide)
                        {
                            if (Math.Abs(ml.cAmount + cDutySameSide - (cSum + cDutyOtherSide)) < 1.0M)
                            {
                                ml.cAmount = cSum + cDutyOtherSide - cDutySameSide;
                            }
                        }

                        // The balanced client amount is kept for the final one-cent check against
                        // the tender side.
                        cTenderAmount = ml.cAmount;
                    }


                    // sTenderAcc and cLineAmount are reused to pick the tender account that
                    // becomes the opposite account of the client move against tenders.
                    sTenderAcc = "";
                    cLineAmount = 0;

                    //tenders
                    for (int j = 0; bRetVal && j < _dvTender.Count; j++)
                    {
                        tv = _dvTender[j];

                        short iTenderType = Convert.ToInt16(tv["iTenderId"]);


                        short iTenderTypeSupplierNum = 0;
                        decimal cAmount = 0;
                        decimal cAmountStage2 = 0;
                        int iPaymentsCount = 1;
                        string sTenderDetails = "";
                        // Only credit card tenders read sDetails. Its first character is parsed as
                        // the supplier number used in the cash account lookup, defaulting to 1
                        // when it is not a digit or the string is empty.
                        if (iTenderType == (int)EldeTro.eTenderType_t.CreditCard )
                        {
                            sTenderDetails = tv["sDetails"].ToString();
                            try
                            {
                                iTenderTypeSupplierNum = Convert.ToInt16( sTenderDetails.Substring(0, 1));
                            }
                            catch
                            {
                                iTenderTypeSupplierNum = 1;
                            }

                            // With separate value dates, sDetails is split on ';'. Field 2 gives
                            // the payment count, field 3 the first payment and field 4 each later
                            // payment. A missing or unparsable field keeps its default: count 1,
                            // amounts 0.
                            if (_Params.bSapareateValueDate_OnCCPayments)
                            {
                                string[] sArr = sTenderDetails.Split(Convert.ToChar(";"));
                                try
                                {
                                    iPaymentsCount = Convert.ToInt16(sArr[2]);
                                }
                                catch { }
                                try
                                {
                                    cAmount = Convert.ToDecimal(sArr[3]);
                                    cAmountStage2 = Convert.ToDecimal(sArr[4]);
                                }
                                catch { }
                            }
                        }

                        // One move is emitted per payment. For example, count 3 with fields 40 and
                        // 30 yields moves of 40, 30 and 30, with value dates one month apart
                        // starting at the document date.
                        for (int k = 0; k < iPaymentsCount; k++)
                        {
                            ml = new CZoom_MoveInLine(_Params);

                            lstTenderLines.Add(ml);

                            ml.iInvoiceId = Convert.ToInt32(hv["iInvoiceId"]);
                            ml.iLineIndex = ++iMoves;

                            ml.sRef1 = ml.iInvoiceId.ToString();

                            // sTenderDetails is filled only for credit cards; for other types the
                            // splits below see an empty string and sRef2 stays empty. For type 2
                            // the reference is the last 5 characters of the first field, for type
                            // 3 the last 4 characters of field 5.
                            ml.sRef2 = "";
                            if (iTenderType == 2)
                            {
                                try
                                {
                                    string sRef2 = sTenderDetails.Split(Convert.ToChar(";"))[0];
                                    if (sRef2.Length > 5)
                                    {
                                        sRef2 = sRef2.Substring(sRef2.Length - 5);
                                    }
                                    ml.sRef2 = sRef2;
                                }
                                catch { }
                            }
                            else if (iTenderType == 3)
                            {
                                try
                                {
                                    string sRef2 = "";
                                    string[] arList = sTenderDetails.Split(Convert.ToChar(";"));
                                    try
                                    {
                                        sRef2 = arList[5];
                                    }
                                    catch
                                    {
                                        sRef2 = "";
                                    }
                                    if (sRef2.Length > 4)
                                    {
                                        sRef2 = sRef2.Substring(sRef2.Length - 4);
                                    }
                                    ml.sRef2 = sRef2;
                                }
                                catch { }
                            }

                            // Tender moves take only the document date from the header; the value
                            // date is set below and can shift by the payment index.
                            if (_Params.bTreatdtValueAsdtDoc)
                            {
                                ml.dtCreated = Convert.ToDateTime(hv["dtValue"]);
                            }
                            else
                            {
                                ml.dtCreated = Convert.ToDateTime(hv["dtCreated"]);
                            }
                                
                            if (_Params.bSapareateValueDate_OnCCPayments && iPaymentsCount>1)
                            {
                                ml.dtValue = Convert.ToDateTime(ml.dtCreated).AddMonths(k);
                            }
                            else
                            {
                                ml.dtValue = Convert.ToDateTime(ml.dtCreated);
                            }


                            ml.iCurrency = Convert.ToInt16(tv["iCurrency"]);
                            // The cash account depends on tender type, currency and supplier
                            // number. If none is configured, the method marks failure and appends
                            // a Hebrew message naming the tender kind and whether it is local or
                            // foreign. It still adds this move and finishes the current tender's
                            // payments before the loop stops.
                            ml.sAcc = _AccKupa.GetAccKupa(_iInvoiceItemId, _iInvoiceItemId, iTenderType, ml.iCurrency, iTenderTypeSupplierNum);

                            if (ml.sAcc.Length == 0)
                            {
                                bRetVal = false;

                                String sAccMsg = "";
                                switch (iTenderType)
                                {
                                    case (Int16)EldeTro.eTenderType_t.Cash:
                                        sAccMsg += "מזומן";
                                        break;
                                    case (Int16)EldeTro.eTenderType_t.Check:
                                        sAccMsg += "שיקים";
                                        break;
                                    case (Int16)EldeTro.eTenderType_t.CreditCard:
                                        sAccMsg += "כ. אשראי";
                                        break;
                                    case  (Int16)EldeTro.eTenderType_t.BankTrans:
                                        sAccMsg += "העבר בנקאית";
                                        break;
                                    default:
                                        sAccMsg += "סוג תשלום לא ידוע";
                                        break;
                                }
                                if (ml.iCurrency == 0)
                                {
                                    sAccMsg += " שקלי";
                                }
                                else
                                {
                                    sAccMsg += " מטבע חוץ";
                                }
                                sErrMsg += ml.iInvoiceId.ToString() + ": חשבון קופה אינו מוגדר\n" + sAccMsg;
                            }

                            ml.sAccOposit = sClientAcc;

                            // Split payments take their amounts from sDetails; otherwise the
                            // tender's own cAmount is used. Credit invoices negate the amount
                            // before conversion.
                            if (_Params.bSapareateValueDate_OnCCPayments && iPaymentsCount > 1)
                            {
                                ml.cAmount = k == 0 ? cAmount : cAmountStage2;
                            }
                            else
                            {
                                ml.cAmount = Convert.ToDecimal(tv["cAmount"]);
                            }

                            if (iInvoiceType == (Int16)EldeTro.eInvoiceType_t.InvoiceCredit)
                            {
                                ml.cAmount = ml.cAmount* -1;
                            }

                            // Foreign tenders keep cAmount as the local value and derive the
                            // foreign amount by dividing it by the rate, e.g. 350 at 3.5 gives
                            // 100.
                            if (ml.iCurrency > 0)
                            {
                                ml.cExchangeRate = Convert.ToDecimal(tv["cExchangeRate"]);
                                if (ml.cExchangeRate == 0)
                                {
                                    ml.cExchangeRate = 1.0M;
                                }

                                ml.cAmountForiegn = ml.cAmount / ml.cExchangeRate;
                                ml.cAmountForiegn = Math.Round(ml.cAmountForiegn, 4);
                            }


                            // The chosen tender account is the first tender's, or that of any
                            // tender whose amount exceeds the stored cLineAmount. cLineAmount
                            // stores the amount multiplied by the rate when the rate is above 1.
                            if (sTenderAcc.Length == 0 || ml.cAmount > cLineAmount)
                            {
                                sTenderAcc = ml.sAcc;

                                cLineAmount = ml.cAmount * (ml.cExchangeRate > 1 ? ml.cExchangeRate : 1);
                            }

                            // Tender moves are Debit for invoices and Credit for credit invoices,
                            // against the client account.
                            ml.eDeditCredit = _bIsCreditDoc ? eDeditCredit_t.Credit : eDeditCredit_t.Debit;
                            ml.sRemark = ml.sDetails = hv["sClientName"].ToString();

                            lstMoveInLines.Add(ml);
                        }
                    }

                    //create client line
                    if (bRetVal && iCount_ITenders > 0)
                    {
                        // The client move against tenders is added when the header reports
                        // tenders. It takes the header total and is posted opposite sTenderAcc,
                        // Credit for invoices and Debit for credit invoices.
                        ml = new CZoom_MoveInLine(_Params);

                        ml.iInvoiceId = Convert.ToInt32(hv["iInvoiceId"]);
                        ml.iLineIndex = ++iMoves;

                        ml.sRef1 = ml.iInvoiceId.ToString();
                        ml.sRef2 = "";

                        if (_Params.bTreatdtValueAsdtDoc)
                        {
                            ml.dtCreated = Convert.ToDateTime(hv["dtValue"]);
                            ml.dtValue = Convert.ToDateTime(hv["dtValue"]);
                        }
                        else
                        {
                            ml.dtCreated = Convert.ToDateTime(hv["dtCreated"]);
                            ml.dtValue = Convert.ToDateTime(hv["dtCreated"]);
                        }

                        ml.sAcc = sClientAcc;


                        // Its currency is the tenders' shared currency when they do not mix,
                        // otherwise the header's.
                        if (bTendersMixed == false)
                        {
                            ml.iCurrency = iFirstTenderCurrency;
                        }
                        else
                        {
                            ml.iCurrency = Convert.ToInt16(hv["iCurrency"]);
                        }
                        ml.cAmount = Convert.ToDecimal(hv["cAmount"]);

                        if (ml.iCurrency > 0)
                        {
                            // A header rate of 0 or 1 is replaced by the rate of a tender in the
                            // same currency, and the loop keeps the last match. The foreign amount
                            // is then rounded to 4 and then to 2 places.
                            ml.cExchangeRate = Convert.ToDecimal(hv["cExchangeRate"]);
                            if (ml.cExchangeRate == 0 || ml.cExchangeRate == 1)
                            {
                                foreach (DataRowView dv in _dvTender)
                                {
                                    if (ml.iCurrency == Convert.ToInt16(dv["iCurrency"]))
                                    {
                                        ml.cExchangeRate = Convert.ToDecimal(dv["cExchangeRate"]);
                                    }
                                }

                            }
                            if (ml.cExchangeRate == 0)
                            {
                                ml.cExchangeRate = 1.0M;
                            }

                            ml.cAmountForiegn = ml.cAmount / ml.cExchangeRate;
                            ml.cAmountForiegn = Math.Round(ml.cAmountForiegn, 4);
                            ml.cAmountForiegn = Math.Round(ml.cAmountForiegn, 2);
                        }


                        ml.sAccOposit = sTenderAcc;


                        ml.eDeditCredit = _bIsCreditDoc ? eDeditCredit_t.Debit : eDeditCredit_t.Credit;
                        ml.sRemark = ml.sDetails = hv["sClientName"].ToString();

                        lstMoveInLines.Add(ml);


                        {
                            // Tender moves are rounded to 2 places, and the client move is pulled
                            // to their sum when the gap is under 1, first for foreign and then for
                            // local amounts. For example, tenders of 60.004 and 39.994 round to
                            // 60.00 and 39.99, so a client amount of 100.00 becomes 99.99.
                            decimal cSum = 0;
                            for (int z1 = 0; z1 < lstTenderLines.Count; z1++)
                            {
                                ((CZoom_MoveInLine)lstTenderLines[z1]).cAmountForiegn = Math.Round(((CZoom_MoveInLine)lstTenderLines[z1]).cAmountForiegn, 2);
                                ((CZoom_MoveInLine)lstTenderLines[z1]).cAmount = Math.Round(((CZoom_MoveInLine)lstTenderLines[z1]).cAmount, 2);
                            }

                            for (int z1 = 0; z1 < lstTenderLines.Count; z1++)
                            {
                                cSum += ((CZoom_MoveInLine)lstTenderLines[z1]).cAmountForiegn;
                            }
       
                            if (ml.cAmountForiegn != Math.Abs(cSum))
                            {
                                if (Math.Abs(ml.cAmountForiegn - cSum) < 1.0M)
                                {
                                    ml.cAmountForiegn = cSum;
                                }
                            }

                            cSum = 0;
                            for (int z1 = 0; z1 < lstTenderLines.Count; z1++)
                            {
                                cSum += ((CZoom_MoveInLine)lstTenderLines[z1]).cAmount;
                            }

                            if (ml.cAmount != Math.Abs(cSum))
                            {
                                if (Math.Abs(ml.cAmount - cSum) < 1.0M)
                                {
                                    ml.cAmount = cSum;
                                }
                            }

                            // When the income-side client amount is positive and differs from this
                            // client amount by exactly 0.01, the difference is added to both this
                            // move and the first tender move. For example, 100.00 against 99.99
                            // adds 0.01 to each. An exception here, such as from an empty tender
                            // list, is ignored.
                            try
                            {
                                if (cTenderAmount > 0 && Math.Abs(cTenderAmount - ml.cAmount) == Convert.ToDecimal(0.01))
                                {
                                    decimal d30June2023Diff = cTenderAmount - ml.cAmount;
                                    ml.cAmount += d30June2023Diff;

                                    ((CZoom_MoveInLine)lstTenderLines[0]).cAmount += d30June2023Diff;
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Any exception while filling makes the method return false without adding a
                // message. Moves appended before the exception remain in lstMoveInLines.
                bRetVal = false;
            }

            return bRetVal;
        }


        /// <summary>
        /// Parameterless constructor. All working state is inherited from the base class and
        /// prepared by Fill.
        /// </summary>
        public CZoom()
        {
        }
    }
}
