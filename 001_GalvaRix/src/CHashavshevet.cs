/*
 * Turns invoice lines, tender (payment) rows and, optionally, bank-deposit rows into balanced
 * double-entry move-in lines. It then writes them out as fixed-format and CSV files and a client
 * list file, or hands them out as web-service line objects. Fill prepares the barcode and cash-box
 * repositories, runs InitParams and then FillLines, which calls FormatLine_InvoiceLine once per
 * source row and appends each result to lstMoveInLines; ReductionByAccs can then merge duplicates.
 * WriteToFile, FileLines and the ToList methods only read lstMoveInLines, so their output reflects
 * what Fill built. Account lookups share the _CashAccClient cache, and lstInvoiceIds tracks
 * invoice ids when VAT is gathered onto one line per invoice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Collections;
using System.Text;
using EldeTro;

namespace GalvaRix
{
    namespace HashExport
    {
        /// <summary>
        /// Export step built on BCBookKeepingExport. It overrides Fill, FillLines, WriteToFile and
        /// FileLines and reads fields not declared here, such as _Params, _drHeader, _dvLines,
        /// _dvTender, _dvDepositsLines and dvClients.
        /// </summary>
        public class CHashavshevet : BCBookKeepingExport
        {
            /// <summary>
            /// Fills lstMoveInLines for the current export. Returns false when InitParams fails,
            /// when FillLines fails (with its message left in sErrMsg), or when anything throws; an
            /// exception does not put any message into sErrMsg.
            /// </summary>
            public override bool Fill(ref string sErrMsg)
            {
                bool res = true;
                try
                {
                    // Both helpers are created lazily, so a second Fill on the same instance
                    // reuses them; FillLines repeats the same checks so it can also be called on
                    // its own.
                    if (_BarcodesRepo == null)
                    {
                        _BarcodesRepo = new CBarcodesRepo(_DBInterface, _Items, eLang_t.Heb, _iInvoiceItemId);
                    }
                    if (_AccKupa == null)
                    {
                        _AccKupa = new CAccKupa(_DBInterface);
                    }
                    // Parameters must be loaded before any line is built, because
                    // FormatLine_InvoiceLine reads _Params throughout.
                    res = InitParams();
                    if (res)
                    {
                        res = FillLines(ref sErrMsg);
                        // Merging runs only after every source row produced a line, and its own
                        // result does not change what Fill returns.
                        if (res && _Params.bHashReductionByAccs)
                        {
                            ReductionByAccs();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception object is dropped here, so callers see only false and whatever
                    // sErrMsg already held.
                    res = false;
                }
                return res;
            }
            /// <summary>
            /// Collapses lines that share invoice type, first reference, all four account numbers
            /// and value date into the first such line, summing local and foreign amounts and
            /// quantities. Example: two lines for invoice 100 with the same accounts and debit1 of
            /// 50 and 30 become one line with debit1 80, and the second line is removed from
            /// lstMoveInLines. Details, second reference and other fields of the later lines are
            /// not carried over.
            /// </summary>
            private bool ReductionByAccs()
            {
                bool res = true;
                try
                {
                    string sKey;
                    Dictionary<string, CHash_MoveInLine> dctMoveInLine = new Dictionary<string, CHash_MoveInLine>();
                    List<CHash_MoveInLine> lstLineToRemove = new List<CHash_MoveInLine>();
                    CHash_MoveInLine moveInLine1;
                    foreach (CHash_MoveInLine moveInLine in lstMoveInLines)
                    {
                        // dtValue.ToString() includes the time of day, so lines on the same date
                        // with different times stay separate. Amounts are not part of the key, so
                        // lines differing only in amount merge.
                        sKey = moveInLine.iInvoiceType.ToString() + "~" + moveInLine.sRef1 + "~" + moveInLine.sAccDebit1 + "~" + moveInLine.sAccDebit2 + "~" + moveInLine.sAccCredit1 + "~" + moveInLine.sAccCredit2 + "~" + moveInLine.dtValue.ToString();
                        if (!dctMoveInLine.ContainsKey(sKey))
                        {
                            // The first line seen with a key becomes the accumulator; it is the
                            // same object held in lstMoveInLines, so the sums added below show up
                            // in the list.
                            dctMoveInLine.Add(sKey, moveInLine);
                        }
                        else
                        {
                            moveInLine1 = dctMoveInLine[sKey];
                            moveInLine1.cAccDebit1 += moveInLine.cAccDebit1;
                            moveInLine1.cAccDebit2 += moveInLine.cAccDebit2;
                            moveInLine1.cAccCredit1 += moveInLine.cAccCredit1;
                            moveInLine1.cAccCredit2 += moveInLine.cAccCredit2;
                            moveInLine1.cAccDebit1_Forign += moveInLine.cAccDebit1_Forign;
                            moveInLine1.cAccDebit2_Forign += moveInLine.cAccDebit2_Forign;
                            moveInLine1.cAccCredit1_Forign += moveInLine.cAccCredit1_Forign;
                            moveInLine1.cAccCredit2_Forign += moveInLine.cAccCredit2_Forign;
                            moveInLine1.dQty += moveInLine.dQty;
                            dctMoveInLine[sKey] = moveInLine1;
                            // Only the local-currency amounts of the duplicate are zeroed; its
                            // foreign amounts and quantity stay as they were when it is queued for
                            // removal.
                            moveInLine.cAccDebit1 = moveInLine.cAccDebit2 = moveInLine.cAccCredit1 = moveInLine.cAccCredit2 = decimal.Zero;
                            lstLineToRemove.Add(moveInLine);
                        }
                    }
                    // Removal happens in a second loop because changing a List<T> while foreach
                    // enumerates it throws InvalidOperationException.
                    foreach (CHash_MoveInLine moveInLine in lstLineToRemove)
                    {
                        lstMoveInLines.Remove(moveInLine);
                    }
                }
                catch (Exception ex)
                {
                    res = false;
                }
                return res;
            }
            /// <summary>
            /// Writes the built lines to sDirPath in stages: the main MOVEIN file, then optional
            /// MOVEIN.CSV, MOVEINY.CSV and MOVEINX.CSV, then the client file HESHIN.DAT. Each stage
            /// runs only if the ones before left res true. Every StreamWriter is opened with append
            /// set to true, so calling this twice for the same folder adds the lines again to the
            /// existing files instead of replacing them.
            /// </summary>
            public override bool WriteToFile(string sDirPath)
            {
                bool res = true;
                try
                {
                    string sLine;
                    List<BCBookKeepingExport_MoveInLine> lstLines = null;
                    lstLines = lstMoveInLines;
                    List<int> lstBuisiness = new List<int>();
                    CHash_MoveInLine moveInLine;
                    if (res == true)
                    {
                        try
                        {
                            // bHashDos selects the .DAT name, otherwise .DOC; the writer's
                            // encoding comes from _Params.MOVEIN_Encoding.
                            using (StreamWriter sw = new StreamWriter(sDirPath + "\\MOVEIN." + (this._Params.bHashDos ? "DAT" : "DOC"), true, _Params.MOVEIN_Encoding))
                            {
                                // res is set back to true inside the loop, so only an exception
                                // ends this loop early.
                                for (int i = 0; res && i < lstLines.Count; i++)
                                {
                                    moveInLine = (CHash_MoveInLine)lstLines[i];
                                    // The fixed-format text of each line comes from
                                    // CHash_MoveInLine.ToString, the same text that FileLines
                                    // returns.
                                    sLine = moveInLine.ToString();
                                    res = true;
                                    // When either DOS flag is set, the text is round-tripped
                                    // through code page 862: characters that code page cannot
                                    // represent are replaced through the encoding's fallback
                                    // before the writer encodes the line with its own encoding.
                                    if ((this._Params.bHashDos) || this._Params.bMOVEIN_DOsEncoding)
                                    {
                                        Encoding enc = Encoding.GetEncoding("DOS-862");
                                        byte[] utf8Bytes = enc.GetBytes(sLine);
                                        string s3 = enc.GetString(utf8Bytes);
                                        sw.WriteLine(s3);
                                    }
                                    else
                                    {
                                        sw.WriteLine(sLine);
                                    }
                                }
                                sw.Flush();
                                sw.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            res = false;
                        }
                    }

                    // The plain CSV copy is written in ISO-8859-8-I whatever MOVEIN_Encoding is
                    // set to, and each record comes from To_CSV_String.
                    if (res && _Params.bCSV)
                    {
                        try
                        {
                            using (StreamWriter sw = new StreamWriter(sDirPath + "\\MOVEIN." + (this._Params.bHashDos ? "CSV" : "CSV"), true, Encoding.GetEncoding("ISO-8859-8-I")))
                            {
                                // An exception inside this loop ends writing of this file without
                                // changing res, and the finally block still flushes and closes
                                // what was written, so the next stage still runs.
                                try
                                {
                                    for (int i = 0; res && i < lstLines.Count; i++)
                                    {
                                        moveInLine = (CHash_MoveInLine)lstLines[i];
                                        sLine = moveInLine.To_CSV_String();
                                        res = true;
                                        if ((this._Params.bHashDos) || this._Params.bMOVEIN_DOsEncoding)
                                        {
                                            Encoding enc = Encoding.GetEncoding("DOS-862");
                                            byte[] utf8Bytes = enc.GetBytes(sLine);
                                            string s3 = enc.GetString(utf8Bytes);
                                            sw.WriteLine(s3);
                                        }
                                        else
                                        {
                                            sw.WriteLine(sLine);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                                finally
                                {
                                    sw.Flush();
                                    sw.Close();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            res = false;
                        }
                    }

                    // MOVEINY.CSV receives only receipt and deposit lines, the ones
                    // FormatLine_InvoiceLine marks with iInvoiceType 1, formatted with
                    // To_CSV_String(true).
                    if (res && _Params.bMoveInY_CSV)
                    {
                        try
                        {
                            using (StreamWriter sw = new StreamWriter(sDirPath + "\\MOVEINY." + (this._Params.bHashDos ? "CSV" : "CSV"), true, Encoding.GetEncoding("ISO-8859-8-I")))
                            {
                                try
                                {
                                    for (int i = 0; res && i < lstLines.Count; i++)
                                    {
                                        moveInLine = (CHash_MoveInLine)lstLines[i];
                                        // Lines of other types are skipped entirely rather than
                                        // written as empty rows.
                                        if (moveInLine.iInvoiceType == 1)
                                        {
                                            sLine = moveInLine.To_CSV_String(true);
                                            res = true;
                                            if ((this._Params.bHashDos) || this._Params.bMOVEIN_DOsEncoding)
                                            {
                                                Encoding enc = Encoding.GetEncoding("DOS-862");
                                                byte[] utf8Bytes = enc.GetBytes(sLine);
                                                string s3 = enc.GetString(utf8Bytes);
                                                sw.WriteLine(s3);
                                            }
                                            else
                                            {
                                                sw.WriteLine(sLine);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                                finally
                                {
                                    sw.Flush();
                                    sw.Close();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            res = false;
                        }
                    }

                    // MOVEINX.CSV summarises every non-receipt line. Lines are grouped by first
                    // reference, debit1 and credit1 accounts, currency, value and reference dates,
                    // sales and event segments and profit center; both credit slots fold into
                    // credit1 and both debit slots into debit1. ToList_wsMoveInXLine builds the
                    // same groups, so the two keys need to change together.
                    if (res && _Params.bMoveinX_CSV)
                    {
                        CHash_MoveInLine moveInLineX;
                        Dictionary<string, CHash_MoveInLine> lstInvs = new Dictionary<string, CHash_MoveInLine>();
                        {
                            string skey;
                            for (int i = 0; res && i < lstLines.Count; i++)
                            {
                                moveInLine = (CHash_MoveInLine)lstLines[i];
                                if (moveInLine.iInvoiceType != 1)
                                {
                                    // Dates enter the key as short date strings, so times of day
                                    // are ignored. Example: invoice 100 with two lines for the
                                    // same client and income account, each with debit1 117 and
                                    // credit1 100 plus credit2 17, ends up as one entry with
                                    // debit1 234, credit1 234 and dQty 2.
                                    skey = moveInLine.sRef1 + "~" + moveInLine.sAccDebit1 + "~" + moveInLine.sAccCredit1 + "~" + moveInLine.iCurrency.ToString() + "~" + moveInLine.dtValue.ToShortDateString() + "~"
                                           + moveInLine.dtRef1.ToShortDateString() + "~" + moveInLine.iSalesSegment.ToString() + "~" + moveInLine.iEventSegment.ToString() + "~" + moveInLine.sProfitCenter;
                                    if (lstInvs.ContainsKey(skey))
                                    {
                                        moveInLineX = lstInvs[skey];
                                        moveInLineX.cAccCredit1 += (moveInLine.cAccCredit1 + moveInLine.cAccCredit2);
                                        moveInLineX.cAccDebit1 += (moveInLine.cAccDebit1 + moveInLine.cAccDebit2);
                                        // dQty counts the merged lines, not the quantities on
                                        // them.
                                        moveInLineX.dQty += decimal.One;
                                    }
                                    else
                                    {
                                        moveInLineX = new CHash_MoveInLine(_Params);
                                        // The chained assignment blanks move type and both
                                        // references; sRef1 is then filled from the source line,
                                        // so only sMoveType and sRef2 remain empty.
                                        moveInLineX.sMoveType = moveInLineX.sRef1 = moveInLineX.sRef2 = "";
                                        moveInLineX.sRef1 = moveInLine.sRef1;
                                        moveInLineX.sAccDebit1 = moveInLine.sAccDebit1;
                                        moveInLineX.sAccCredit1 = moveInLine.sAccCredit1;
                                        // Converting through the short date string drops the time
                                        // of day; the parse uses the current culture, the same one
                                        // that produced the string.
                                        moveInLineX.dtValue = Convert.ToDateTime(moveInLine.dtValue.ToShortDateString());
                                        moveInLineX.dtRef1 = Convert.ToDateTime(moveInLine.dtRef1.ToShortDateString());
                                        moveInLineX.iCurrency = moveInLine.iCurrency;
                                        moveInLineX.iSalesSegment = moveInLine.iSalesSegment;
                                        // Summary lines carry the fixed sales-segment account text
                                        // "0000".
                                        moveInLineX.sAccSalesSegment = "0000";
                                        moveInLineX.iEventSegment = moveInLine.iEventSegment;
                                        moveInLineX.sProfitCenter = moveInLine.sProfitCenter;
                                        moveInLineX.cAccCredit1 = (moveInLine.cAccCredit1 + moveInLine.cAccCredit2);
                                        moveInLineX.cAccDebit1 = (moveInLine.cAccDebit1 + moveInLine.cAccDebit2);
                                        moveInLineX.dQty = decimal.One;
                                        lstInvs.Add(skey, moveInLineX);
                                    }
                                }
                            }
                        }
                        try
                        {
                            // Unlike the other two CSV files, MOVEINX.CSV uses MOVEIN_Encoding,
                            // and each record is formatted by To_MoveInX_CSV_String with the
                            // invoice item id.
                            using (StreamWriter sw = new StreamWriter(sDirPath + "\\MOVEINX." + (this._Params.bHashDos ? "CSV" : "CSV"), true, _Params.MOVEIN_Encoding))
                            {
                                try
                                {
                                    foreach (KeyValuePair<string, CHash_MoveInLine> kvp in lstInvs)
                                    {
                                        // Summary lines are written in the dictionary's
                                        // enumeration order.
                                        moveInLine = kvp.Value;
                                        sLine = moveInLine.To_MoveInX_CSV_String(_iInvoiceItemId);
                                        res = true;
                                        if ((this._Params.bHashDos) || this._Params.bMOVEIN_DOsEncoding)
                                        {
                                            Encoding enc = Encoding.GetEncoding("DOS-862");
                                            byte[] utf8Bytes = enc.GetBytes(sLine);
                                            string s3 = enc.GetString(utf8Bytes);
                                            sw.WriteLine(s3);
                                        }
                                        else
                                        {
                                            sw.WriteLine(sLine);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                                finally
                                {
                                    sw.Flush();
                                    sw.Close();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            res = false;
                        }
                    }
                    if (res)
                    {
                        // The client file is produced only in the two modes where clients have
                        // their own accounts; in any other mode this stage writes nothing and res
                        // stays as it was.
                        if (this._Params.eClientAcc_Mode == eClientAcc_Mode_t.EachClientGetsAccount || this._Params.eClientAcc_Mode == eClientAcc_Mode_t.Mix_OnlyMarkedGetsAccount)
                        {
                            string sSortCode = "";
                            string sSortCode1 = "";

                            // Sort code for clients that pay VAT; a missing or empty parameter
                            // falls back to "130". sHashSortCode_1 below is used for clients whose
                            // bNoVat is true, with the same fallback.
                            sSortCode = _DBInterface.GetParam(_iInvoiceItemId, "sHashSortCode_0");
                            if (sSortCode == null)
                                sSortCode = "";
                            if (sSortCode.Length == 0)
                                sSortCode = "130";

                            sSortCode1 = _DBInterface.GetParam(_iInvoiceItemId, "sHashSortCode_1");
                            if (sSortCode1 == null)
                                sSortCode1 = "";
                            if (sSortCode1.Length == 0)
                                sSortCode1 = "130";


                            // The HESHIN.DAT path is stored in the shared _Params, so it remains
                            // there after this call.
                            _Params.sFileName = sDirPath + "\\HESHIN.DAT";

                            string sSortCodeToUse;

                            // dv is the same DataView object as dvClients, so the RowFilter set
                            // below stays on dvClients after this method returns.
                            DataView dv = dvClients;

                            //לקוחות המסומנים כחייבים ולקוחות ספציפיים בלבד
                            if (this._Params.eClientAcc_Mode == eClientAcc_Mode_t.Mix_OnlyMarkedGetsAccount)
                            {
                                // In the mixed mode only clients with a non-empty sHashClientId
                                // are listed; in EachClientGetsAccount mode all rows of the view
                                // are written.
                                dv.RowFilter = "len(sHashClientId) > 0";
                            }
                            if (dv != null && dv.Count > 0)
                            {
                                try
                                {
                                    // Client rows use HESHIN_Encoding, and the code page 862 round
                                    // trip below depends on bHESHIN_DOsEncoding rather than the
                                    // MOVEIN flags.
                                    using (StreamWriter sw = new StreamWriter(_Params.sFileName, true, _Params.HESHIN_Encoding))
                                    {
                                        for (int i = 0; res && i < dv.Count; i++)
                                        {
                                            DataRowView dr = dv[i];

                                            sLine = "";
                                            try
                                            {
                                                // The flag is compared as text with true.ToString(),
                                                // which is "True"; if reading the column throws, the
                                                // catch uses "130" directly instead of either
                                                // configured code.
                                                sSortCodeToUse = dr["bNoVat"].ToString() == true.ToString() ? sSortCode1 : sSortCode;
                                            }
                                            catch
                                            {
                                                sSortCodeToUse = "130";
                                            }
                                            // On failure FormatLine_ClientLine leaves sLine empty,
                                            // so an empty line is still written and the loop then
                                            // stops because res is false; WriteToFile then returns
                                            // false. An exception while writing is caught below
                                            // without changing res.
                                            res = FormatLine_ClientLine(dr, ref sLine, _Params.iAddNumberToClientId, _Params.eClientAcc_Mode, _Params.bReverseHeb, sSortCodeToUse); ;

                                            if (_Params.bHESHIN_DOsEncoding)
                                            {
                                                Encoding enc = Encoding.GetEncoding("DOS-862");
                                                byte[] utf8Bytes = enc.GetBytes(sLine);
                                                string s3 = enc.GetString(utf8Bytes);
                                                sw.WriteLine(s3);
                                            }
                                            else
                                            {
                                                sw.WriteLine(sLine);
                                            }
                                        }
                                        sw.Flush();
                                        sw.Close();
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                    }
                }
                catch
                {
                    res = false;
                }
                return res;
            }


            /// <summary>
            /// Appends one fixed-width client record to sLine: account number (8), full name (30),
            /// sort code (3), first phone (20) and ID number (12), each passed to CStr.Format with
            /// a space filler. The account follows the same rule as TryGetClientAcc: client id plus
            /// offset in EachClientGetsAccount mode, otherwise sHashClientId as text. Returns false
            /// with sLine emptied when reading or converting any field throws.
            /// </summary>
            private bool FormatLine_ClientLine(DataRowView dr, ref string sLine, int iAddNumberToClientId, eClientAcc_Mode_t eClientAcc_Mode, bool bReverseHeb, string sSortCode)
            {
                bool res = true;
                try
                {
                    if (eClientAcc_Mode == eClientAcc_Mode_t.EachClientGetsAccount)
                    {
                        // Example: with iAddNumberToClientId 100000 and iClientId 42 the account
                        // is "100042", the same number FormatLine_InvoiceLine books for that
                        // client.
                        sLine += CStr.Format((iAddNumberToClientId + Convert.ToInt32(dr["iClientId"])).ToString(), 8, " ");
                    }
                    else
                    {
                        sLine += CStr.Format(dr["sHashClientId"].ToString(), 8, " ");
                    }

                    // With bReverseHeb the name passes through CStr.ReverseHeb before it is
                    // padded.
                    sLine += CStr.Format(bReverseHeb ? CStr.ReverseHeb(dr["sFullName"].ToString()) : dr["sFullName"].ToString(), 30, " ");
                    sLine += CStr.Format(sSortCode, 3, " ");
                    sLine += CStr.Format(dr["sTel1"].ToString(), 20, " ");

                    // The ID number is kept only if each character is a digit 0 to 9; "12345678"
                    // is written as is, while "1234-567" becomes empty. An empty sID stays empty.
                    string s1 = dr["sID"].ToString();
                    char chr1;
                    bool b1 = true;
                    for (int i = 0; b1 && i < s1.Length; i++)
                    {
                        chr1 = Convert.ToChar(s1.Substring(i, 1));
                        if (chr1 < Convert.ToChar("0") || chr1 > Convert.ToChar("9"))
                        {
                            b1 = false;
                        }
                    }
                    if (b1 == false)
                    {
                        s1 = "";
                    }

                    sLine += CStr.Format(s1, 12, " ");
                }
                catch (Exception ex)
                {
                    sLine = "";
                    res = false;
                }
                return res;
            }
            /// <summary>
            /// Returns the same text lines as the main MOVEIN file, built with ToString, but
            /// without the code page round trip.
            /// </summary>
            public override string[] FileLines()
            {
                CHash_MoveInLine moveInLine;
                ArrayList lstLines = new ArrayList();
                {
                    for (int i = 0; i < lstMoveInLines.Count; i++)
                    {
                        moveInLine = (CHash_MoveInLine)lstMoveInLines[i];
                        lstLines.Add(moveInLine.ToString());
                    }
                }
                return (string[])lstLines.ToArray(typeof(string));
            }
            /// <summary>
            /// Builds lstMoveInLines in three passes: one line per invoice row in _dvLines, one or
            /// more per tender row in _dvTender, and, with bExportBankDeposits, one per deposit
            /// row. Each line comes from FormatLine_InvoiceLine; the first null result stops the
            /// work and returns false, with the reason already placed in sErrMsg by that method.
            /// </summary>
            protected override bool FillLines(ref string sErrMsg)
            {
                bool res = true;
                try
                {
                    DataView dvLines = _dvLines;
                    if (_BarcodesRepo == null)
                    {
                        _BarcodesRepo = new CBarcodesRepo(_DBInterface, _Items, eLang_t.Heb, _iInvoiceItemId);
                    }
                    if (_AccKupa == null)
                    {
                        _AccKupa = new CAccKupa(_DBInterface);
                    }

                    CHash_MoveInLine moveInLine;
                    foreach (DataRowView dr in dvLines)
                    {
                        moveInLine = null;
                        if (res)
                        {
                            moveInLine = FormatLine_InvoiceLine(dr, eMoveIn_LineType_t.Invoice, ref sErrMsg);
                        }
                        res = moveInLine != null;
                        if (!res)
                        {
                            break;
                        }
                        // Without bAllVatInOneLine each invoice line is added unchanged. With it,
                        // the second-slot amount of each later line of an invoice (the VAT for
                        // VAT-paying clients) is moved onto the first line added for that invoice.
                        if (_Params.bAllVatInOneLine == false)
                        {
                            lstMoveInLines.Add(moveInLine);
                        }
                        else
                        {
                            CHash_MoveInLine moveInLine1;
                            // sRef1 holds the invoice id as text. The index found in lstInvoiceIds
                            // is used on lstMoveInLines, which relies on both lists gaining one
                            // entry together for every invoice line.
                            int i = lstInvoiceIds.IndexOf(Convert.ToInt32(moveInLine.sRef1));
                            if (i >= 0)
                            {
                                moveInLine1 = (CHash_MoveInLine)lstMoveInLines[i];

                                // b1 is true exactly where FormatLine_InvoiceLine puts the VAT of
                                // a VAT-paying client into credit2: a non-reversed invoice or
                                // credit invoice line, or a reversed storno line. Otherwise the
                                // debit2 slot is the one moved, whatever account it holds.
                                bool b1 = true;
                                if (moveInLine.iInvoiceType == 3)
                                {
                                    if (moveInLine.bStorno == false)
                                    {
                                        b1 = false;
                                    }
                                }
                                else
                                {
                                    if (moveInLine.bStorno)
                                    {
                                        b1 = false;
                                    }
                                }

                                if (b1)
                                {
                                    // The amount moves to the first line and is cleared on the
                                    // current one, so it is counted once; the first line takes the
                                    // current line's account for that slot. A zero amount leaves
                                    // both lines untouched.
                                    if (moveInLine.cAccCredit2 != 0)
                                    {
                                        moveInLine1.cAccCredit2 += moveInLine.cAccCredit2;
                                        moveInLine1.cAccCredit2_Forign += moveInLine.cAccCredit2_Forign;
                                        moveInLine1.sAccCredit2 = moveInLine.sAccCredit2;
                                        moveInLine.cAccCredit2 = default(decimal);
                                        moveInLine.cAccCredit2_Forign = default(decimal);
                                        moveInLine.sAccCredit2 = "";
                                    }
                                }
                                else
                                {
                                    if (moveInLine.cAccDebit2 != 0)
                                    {
                                        moveInLine1.cAccDebit2 += moveInLine.cAccDebit2;
                                        moveInLine1.cAccDebit2_Forign += moveInLine.cAccDebit2_Forign;
                                        moveInLine1.sAccDebit2 = moveInLine.sAccDebit2;
                                        moveInLine.cAccDebit2 = default(decimal);
                                        moveInLine.cAccDebit2_Forign = default(decimal);
                                        moveInLine.sAccDebit2 = "";
                                    }
                                }

                                // When the first line now holds amounts on both second slots for
                                // the same account, the two are netted. Example: credit2 17 and
                                // debit2 5 become credit2 12 and debit2 0 with the debit2 account
                                // cleared; equal amounts leave both at zero and clear the credit2
                                // account.
                                if (moveInLine1.cAccCredit2 > decimal.Zero && moveInLine1.cAccDebit2 > decimal.Zero && moveInLine1.sAccDebit2 == moveInLine1.sAccCredit2)
                                {
                                    if (moveInLine1.cAccCredit2 > moveInLine1.cAccDebit2)
                                    {
                                        moveInLine1.cAccCredit2 -= moveInLine1.cAccDebit2;
                                        moveInLine1.cAccDebit2 = decimal.Zero;
                                        moveInLine1.cAccCredit2_Forign -= moveInLine1.cAccDebit2_Forign;
                                        moveInLine1.cAccDebit2_Forign = decimal.Zero;
                                        moveInLine1.sAccDebit2 = "";
                                    }
                                    else
                                    {
                                        moveInLine1.cAccDebit2 -= moveInLine1.cAccCredit2;
                                        moveInLine1.cAccCredit2 = decimal.Zero;
                                        moveInLine1.cAccDebit2_Forign -= moveInLine1.cAccCredit2_Forign;
                                        moveInLine1.cAccCredit2_Forign = decimal.Zero;
                                        moveInLine1.sAccCredit2 = "";
                                    }
                                }
                            }
                            // The current line is still added after its amount was moved, and its
                            // id is added too, keeping the two lists aligned.
                            lstMoveInLines.Add(moveInLine);
                            lstInvoiceIds.Add(Convert.ToInt32(moveInLine.sRef1));
                        }
                    }
                    if (!res) return res;

                    // The payment-format helper exists only when bdtValueByCreditCompany is set,
                    // and both uses below are guarded by that same flag.
                    CCreditCompany_PaymentType ccPaymentType = null;
                    if (_Params.bdtValueByCreditCompany)
                    {
                        ccPaymentType = new CCreditCompany_PaymentType(_Params.sCreditCompany_PaymentFormat);
                    }

                    DateTime dtValue;
                    // sDetails is split on ';': field 2 is the number of payments, field 3 the
                    // first payment and field 4 each later payment. A missing or unparsable count
                    // leaves 1.
                    foreach (DataRowView dr in _dvTender)
                    {
                        short iPaymentCount = 1;
                        eTenderType_t eTenderType = (eTenderType_t)Convert.ToInt32(dr["iTenderId"]);
                        string[] sDetails = dr["sDetails"].ToString().Split(Convert.ToChar(";"));
                        try
                        {
                            iPaymentCount = Convert.ToInt16(sDetails[2]);
                        }
                        catch { }

                        // A tender row becomes one line unless it is a credit card row with more
                        // than one payment and bSapareateValueDate_OnCCPayments is set.
                        if (eTenderType != eTenderType_t.CreditCard || iPaymentCount <= 1 || !_Params.bSapareateValueDate_OnCCPayments)
                        {
                            if (_Params.bdtValueByCreditCompany)
                            {
                                // The adjusted value date is written back into the tender row,
                                // which is where FormatLine_InvoiceLine reads it; the change stays
                                // in _dvTender.
                                dtValue = Convert.ToDateTime(dr["dtValue"]);
                                dtValue = ccPaymentType.GetdtValue(dtValue);
                                dr["dtValue"] = dtValue;
                            }

                            moveInLine = FormatLine_InvoiceLine(dr, eMoveIn_LineType_t.Reciept, ref sErrMsg);
                            res = moveInLine != null;
                            if (!res)
                            {
                                break;
                            }
                            lstMoveInLines.Add(moveInLine);
                            res = moveInLine != null;
                        }
                        else
                        {
                            // Splits an installment card payment into one receipt line per
                            // payment, each dated one month after the one before. Example: an
                            // amount of 300 in 3 payments of 100 starting on the 10th gives lines
                            // of 100 on the 10th of that month and of the next two. The row itself
                            // is overwritten each time and ends holding the last payment's amount
                            // and date.
                            decimal dFirstPayment = Convert.ToDecimal(sDetails[3]);
                            decimal dNextPayments = Convert.ToDecimal(sDetails[4]);
                            decimal dAmmount = Convert.ToDecimal(dr["cLineAmount"]);
                            dtValue = Convert.ToDateTime(dr["dtValue"]);
                            if (_Params.bdtValueByCreditCompany)
                            {
                                dtValue = ccPaymentType.GetdtValue(dtValue);
                            }
                            for (int i = 0; i < iPaymentCount; i++)
                            {
                                // Fields 3 and 4 are read as given, and the sign of the row's
                                // total is applied to each payment, so a negative total makes
                                // every payment negative.
                                dr["cLineAmount"] = (i == 0 ? dFirstPayment : dNextPayments) * (dAmmount < decimal.Zero ? -1 : 1);
                                // The date is stored as a short date string;
                                // FormatLine_InvoiceLine converts it back with Convert.ToDateTime.
                                dr["dtValue"] = dtValue.AddMonths(i).ToShortDateString();
                                moveInLine = FormatLine_InvoiceLine(dr, eMoveIn_LineType_t.Reciept, ref sErrMsg);
                                // A failed payment is not added to the list and stops the build.
                                res = moveInLine != null;
                                if (!res)
                                {
                                    break;
                                }
                                lstMoveInLines.Add(moveInLine);
                            }
                            // A failed payment also ends the outer loop over tender rows.
                            if (!res)
                            {
                                break;
                            }
                        }
                    }
                    // Deposit lines are formed from _dvDepositsLines; the loop ends after the
                    // first null result, and an exception in this block is caught without changing
                    // res.
                    if (res && _Params.bExportBankDeposits)
                    {
                        DataView dv = _dvDepositsLines;
                        if (dv.Count > 0)
                        {
                            try
                            {
                                for (int i = 0; res && i < dv.Count; i++)
                                {
                                    DataRowView dr = dv[i];

                                    moveInLine = FormatLine_InvoiceLine(dr, eMoveIn_LineType_t.BantDeposit, ref sErrMsg);
                                    lstMoveInLines.Add(moveInLine);
                                    res = moveInLine != null;
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    res = false;
                }
                return res;
            }
            /// <summary>
            /// Builds one balanced move-in line from an invoice, tender or deposit row, finding the
            /// related header through iInvoiceInternalKey in _drHeader. It sets references, dates,
            /// description, up to two debit and two credit accounts with local and foreign amounts,
            /// and extra fields for the non-DOS format. A missing account sets bValid false but the
            /// build goes on, so several messages can gather in sErrMsg; the method returns null in
            /// that case or when anything throws, and the new line otherwise.
            /// </summary>
            private CHash_MoveInLine FormatLine_InvoiceLine(DataRowView dr, eMoveIn_LineType_t eMoveIn_LineType, ref string sErrMsg)
            {
                CBookKeepingExportParams vParams = _Params;
                short iInvoiceItemId = _iInvoiceItemId;
                short iBuisnessItemId = _InvoiceItem.iParentItemId;
                CHash_MoveInLine hashmoveInLine = new CHash_MoveInLine(_Params);

                bool bValid = true;
                eInvoiceType_t eInvoiceType = eInvoiceType_t.Reciept;
                decimal cAccDebit1 = 0;  // amount of debit account 1
                decimal cAccDebit2 = 0;  // amount of debit account 2
                decimal cAccCredit1 = 0; // amount of credit account 1
                decimal cAccCredit2 = 0; // amount of credit account 2

                decimal dAccDebit1 = 0;  // foreign debit 1
                decimal dAccDebit2 = 0;  // foreign debit 2
                decimal dAccCredit1 = 0; // foreign credit 1
                decimal dAccCredit2 = 0; // foreign credit 2

                decimal dExcange = 0;
                decimal cVat = 0;
                decimal dFinalLineDiscount = 0;
                decimal cLineAmount = 0;
                decimal cLineAmountVatExcluded = 0;
                decimal cLinecVat = 0;
                short iCurrency = 0;

                string sAccDebit1 = "";
                string sAccDebit2 = "";
                string sAccCredit1 = "";
                string sAccCredit2 = "";
                string sAccVat = vParams.sAccVat;
                string sAccIncome_MustVat = vParams.sAccIncome_MustVat == null ? "" : vParams.sAccIncome_MustVat;
                string sAccIncome_NoNeedVat = vParams.sAccIncome_NoNeedVat == null ? "" : vParams.sAccIncome_NoNeedVat;
                bool bClientNoVat;
                bool bAccMain_NoVat = vParams.bAccMain_NoVat;
                eClientAcc_Mode_t eClientAccMode = vParams.eClientAcc_Mode;

                int iInvoiceId = 0;
                bool bDorvabex = vParams.bArdani;
                bool bHashOneInvLine = vParams.bHashOneInvLine;
                short iSalesSegment = 0;
                short iResItemId = 0;
                int iOrderId = 0;
                short iBranchId = 0;
                try
                {
                    string sInvoiceNo;
                    short iRefType;
                    int iParentBarcodeId;
                    short iRoomId;
                    string sProfitCenter;
                    string sRef2;
                    DateTime dtBookDate;
                    string sDetails;
                    string sIncomeAcc;
                    string sAccKupa;
                    short iTenderId;
                    short iCCType;
                    string sCCNo;
                    bool bAccHMainFlag;

                    // i is the header key used for every _drHeader lookup below; deposit rows read
                    // it too.
                    int i = Convert.ToInt32(dr["iInvoiceInternalKey"]);
                    // Deposit rows are identified by their own iDepositId instead of the header's
                    // invoice id.
                    iInvoiceId = eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit ? Convert.ToInt32(dr["iDepositId"]) : Convert.ToInt32(_drHeader[i]["iInvoiceId"]);
                    // Deposit rows carry no exchange rate, and a zero rate is treated as 1, so
                    // later multiplication and division by the rate never see zero.
                    dExcange = eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit ? decimal.Zero : Convert.ToDecimal(dr["cExchangeRate"]);
                    if (dExcange == decimal.Zero)
                    {
                        dExcange = decimal.One;
                    }
                    iCurrency = Convert.ToInt16(dr["iCurrency"]);//currency is defined in line
                    try
                    {
                        // Receipts take the branch from the header, other rows from their own
                        // iResItemId; a missing or bad value gives branch 0.
                        iBranchId = Convert.ToInt16(eMoveIn_LineType == eMoveIn_LineType_t.Reciept ? _drHeader[i]["iResItemId"] : dr["iResItemId"]);
                    }
                    catch
                    {
                        iBranchId = 0;
                    }

                    // Invoice rows map raw types 0, 2 and 3 to invoice, credit invoice and storno
                    // invoice; any other raw value keeps the default Reciept. Deposit rows cast
                    // their raw type straight to eInvoiceType_t.
                    switch (eMoveIn_LineType)
                    {
                        case eMoveIn_LineType_t.Invoice:
                            {
                                int invoiceType;
                                invoiceType = Convert.ToInt32(dr["iInvoiceType"]);
                                switch (invoiceType)
                                {
                                    case 0:/* Invoice */
                                        eInvoiceType = eInvoiceType_t.Invoice;
                                        break;
                                    case 2: /* CreditInvoice */
                                        eInvoiceType = eInvoiceType_t.InvoiceCredit;
                                        break;
                                    case 3: //cred inv
                                        eInvoiceType = eInvoiceType_t.StornoInvoice;
                                        break;
                                }
                                break;
                            }
                        case eMoveIn_LineType_t.Reciept:
                            eInvoiceType = eInvoiceType_t.Reciept;
                            break;
                        case eMoveIn_LineType_t.BantDeposit:
                            eInvoiceType = (eInvoiceType_t)Convert.ToInt32(dr["iInvoiceType"]);
                            break;
                    }


                    // A client counts as not paying VAT when the header, or for deposits the row,
                    // says so. For invoice kinds a line with cVat 0 is treated the same way, and
                    // so is every deposit row whose type is an invoice kind.
                    bClientNoVat = (eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit ? Convert.ToBoolean(dr["bClientNoVat"]) : Convert.ToBoolean(_drHeader[i]["bClientNoVat"]));
                    if (!bClientNoVat)
                    {
                        switch (eInvoiceType)
                        {
                            case eInvoiceType_t.Invoice:
                            case eInvoiceType_t.InvoiceCredit:
                            case eInvoiceType_t.StornoInvoice:
                                bClientNoVat = (eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit || Convert.ToDecimal(dr["cVat"]) == 0);
                                break;
                        }
                    }

                    switch (eMoveIn_LineType)
                    {
                        case eMoveIn_LineType_t.Invoice:
                            {
                                // The move type comes from _Params by invoice type and VAT status.
                                // iInvoiceType is written as 0 for invoices and credit invoices, 3
                                // for storno invoices and 1 for receipts and deposits; FillLines
                                // and the CSV stages select lines by these codes.
                                hashmoveInLine.sMoveType = vParams.Get_MoveType(eInvoiceType, bClientNoVat);
                                switch (eInvoiceType)
                                {
                                    case eInvoiceType_t.Invoice:
                                    case eInvoiceType_t.InvoiceCredit:
                                        hashmoveInLine.iInvoiceType = 0;
                                        break;
                                    case eInvoiceType_t.StornoInvoice:
                                        hashmoveInLine.iInvoiceType = 3;
                                        break;
                                }
                                break;
                            }
                        case eMoveIn_LineType_t.Reciept:
                        case eMoveIn_LineType_t.BantDeposit:
                            {
                                hashmoveInLine.iInvoiceType = 1;
                                hashmoveInLine.sMoveType = "";
                                break;
                            }
                    }

                    sInvoiceNo = iInvoiceId.ToString();

                    // sRef1 is the invoice id, or the deposit id for deposit rows, as text.
                    hashmoveInLine.sRef1 = iInvoiceId.ToString();
                    // With bDosYomanZar the reference date is set here; otherwise the same rule is
                    // applied after sRef2 below. Deposits use their own dtDate; other rows use the
                    // header dtValue when bTreatdtValueAsdtDoc is set, else dtCreated.
                    if (vParams.bDosYomanZar)
                    {
                        if (eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit)
                        {
                            hashmoveInLine.dtRef1 = Convert.ToDateTime(dr["dtDate"]);
                        }
                        else
                        {
                            hashmoveInLine.dtRef1 = _Params.bTreatdtValueAsdtDoc ? Convert.ToDateTime(_drHeader[i]["dtValue"]) : Convert.ToDateTime(_drHeader[i]["dtCreated"]);
                        }
                    }
                    try
                    {
                        iResItemId = Convert.ToInt16(iBranchId);
                    }
                    catch
                    {
                        iResItemId = 0;
                    }

                    try
                    {
                        // Invoice and deposit rows carry their own order id; receipts use the
                        // header's. Any failure leaves 0.
                        switch (eMoveIn_LineType)
                        {
                            case eMoveIn_LineType_t.Invoice:
                            case eMoveIn_LineType_t.BantDeposit:
                                iOrderId = Convert.ToInt32(dr["iOrderId"]);
                                break;
                            default:
                                iOrderId = Convert.ToInt32(_drHeader[i]["iOrderId"]);
                                break;
                        }
                    }
                    catch
                    {
                    }

                    iRefType = 0;
                    iParentBarcodeId = 0;
                    iRoomId = 0;
                    sProfitCenter = "";
                    sRef2 = "";

                    try
                    {
                        if (eMoveIn_LineType != eMoveIn_LineType_t.BantDeposit)
                        {
                            iSalesSegment = Convert.ToInt16(_drHeader[i]["iSalesSegment"]);
                        }
                    }
                    catch
                    {
                        iSalesSegment = 0;
                    }

                    // When neither an order nor a sales segment is known, an invoice row whose
                    // iBaseDocType is 100 takes iBaseDocId as its order id and reads that order's
                    // sales segment through dsResHeader. Any failure in this lookup is ignored and
                    // leaves the earlier values.
                    if (iOrderId == 0 && iSalesSegment == 0)
                    {
                        try
                        {
                            if (eMoveIn_LineType != eMoveIn_LineType_t.BantDeposit && eMoveIn_LineType != eMoveIn_LineType_t.Reciept && Convert.ToInt32(dr["iBaseDocType"]) == 100)
                            {
                                try
                                {
                                    iOrderId = Convert.ToInt32(dr["iBaseDocId"].ToString());
                                }
                                catch
                                {
                                }
                                if (iOrderId > 0)
                                {
                                    DataSet ds = _DBInterface.dsResHeader(iResItemId, iOrderId, 0);
                                    try
                                    {
                                        iSalesSegment = Convert.ToInt16(ds.Tables[0].Rows[0]["iSalesSegment"]);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                    hashmoveInLine.iSalesSegment = iSalesSegment;

                    // For invoice rows outside one-line mode the profit center is looked up in the
                    // barcode repository. A room sub-item (iRefType 2 with a positive parent
                    // sub-item id) is looked up as its parent: the parent id and the parent room
                    // with ref type 1.
                    if (eMoveIn_LineType == eMoveIn_LineType_t.Invoice)
                    {
                        if (!bHashOneInvLine)
                        {
                            iRefType = Convert.ToInt16(dr["iRefType"]);
                            int iParentRoom_SubItemId = 0;
                            try
                            {
                                iParentRoom_SubItemId = Convert.ToInt32(dr["iParentRoom_SubItemId"]);
                            }
                            catch
                            {
                            }
                            if (iRefType == 2 && iParentRoom_SubItemId > 0)
                            {
                                iParentBarcodeId = Convert.ToInt32(dr["iParentRoom_SubItemId"]);
                                iRoomId = Convert.ToInt16(dr["iParentRoom_RoomId"]);
                                iRefType = 1;
                                sProfitCenter = _BarcodesRepo.GetProfitCenter(_iInvoiceItemId, iBranchId, iSalesSegment, iRoomId, iRefType, iParentBarcodeId);
                            }
                            else
                            {
                                iParentBarcodeId = Convert.ToInt32(dr["iItemInternalKey"]);
                                iRoomId = Convert.ToInt16(dr["iRefRoomId"]);
                                sProfitCenter = _BarcodesRepo.GetProfitCenter(_iInvoiceItemId, iBranchId, iSalesSegment, iRoomId, iRefType, iParentBarcodeId);
                            }
                            // With bMustUseProfitCenter a missing profit center ends the build at
                            // once: the Hebrew message with the invoice number replaces sErrMsg
                            // and null is returned.
                            if (vParams.bMustUseProfitCenter && sProfitCenter.Length == 0)
                            {
                                string sMsg = "מרכז רווח -  אינו מוגדר";
                                sMsg = sMsg + "\nמספר חשבונית: " + iInvoiceId.ToString();
                                sErrMsg = sMsg;
                                return null;
                            }
                        }
                        else
                        {
                            iParentBarcodeId = 0;
                        }
                    }

                    // Picks the second reference. For receipts with either flag: a check gives the
                    // last 5 characters of the first ';' field; a credit card gives the last 5 of
                    // the deposit number parsed from field 9 by GetsCCDepositNo when
                    // bRef2_DepositNo is set, else the last 4 of field 5; other tenders get the
                    // profit center, which is still empty for receipts. Otherwise bRef2_iOrderId
                    // gives the last 5 digits of the order id, e.g. 1234567 becomes "34567", and
                    // failing that a non-empty profit center is used.
                    if (eInvoiceType == eInvoiceType_t.Reciept && (vParams.bRef2_sCheckNo || _Params.bRef2_DepositNo))
                    {
                        short iTenderId_;
                        string sCheckNo = "";
                        string sRefNo = "";
                        try
                        {
                            sCheckNo = dr["sDetails"].ToString();
                        }
                        catch { }

                        iTenderId_ = Convert.ToInt16(dr["iTenderId"]);
                        if (iTenderId_ == (short)eTenderType_t.Check)
                        {
                            try
                            {
                                sRefNo = sCheckNo.Split(Convert.ToChar(";"))[0];
                                if (sRefNo.Length > 5)
                                {
                                    // Example: a check number "00123456" keeps "23456".
                                    sRefNo = sRefNo.Substring(sRefNo.Length - 5);
                                }
                                sRef2 = sRefNo;
                            }
                            catch { }
                        }
                        else if (iTenderId_ == (short)eTenderType_t.CreditCard)
                        {
                            try
                            {
                                string[] arrDetails = sCheckNo.Split(Convert.ToChar(";"));
                                if (_Params.bRef2_DepositNo)
                                {
                                    string sDepositDetails = "";
                                    string sDepositNo = "";
                                    try
                                    {
                                        // Field 9 is read only when present; otherwise an empty
                                        // string is passed to GetsCCDepositNo.
                                        if (9 < arrDetails.Length)
                                        {
                                            sDepositDetails = arrDetails[9];
                                        }
                                        sDepositNo = GetsCCDepositNo(sDepositDetails);
                                    }
                                    catch { }
                                    sRefNo = sDepositNo;
                                    if (sRefNo.Length > 5)
                                    {
                                        sRefNo = sRefNo.Substring(sRefNo.Length - 5);
                                    }
                                    sRef2 = sRefNo;
                                }
                                else
                                {
                                    try
                                    {
                                        // When the details have fewer than six fields the
                                        // reference is left empty.
                                        sRefNo = arrDetails[5];
                                    }
                                    catch
                                    {
                                        sRefNo = "";
                                    }
                                    if (sRefNo.Length > 4)
                                    {
                                        sRefNo = sRefNo.Substring(sRefNo.Length - 4);
                                    }
                                    sRef2 = sRefNo;
                                }
                            }
                            catch { }
                        }
                        else
                        {
                            sRef2 = sProfitCenter;
                        }
                    }
                    else if (vParams.bRef2_iOrderId)
                    {
                        string sRefOrderId = iOrderId.ToString();
                        if (sRefOrderId.Length > 5)
                        {
                            sRefOrderId = sRefOrderId.Substring(sRefOrderId.Length - 5);
                        }
                        sRef2 = sRefOrderId;
                    }
                    else if (sProfitCenter.Length > 0)
                    {
                        sRef2 = sProfitCenter;
                    }

                    // For the MOVEINX summary the profit center is looked up for every kind of
                    // row, using the branch, segment, room and reference values as they stand
                    // here, which are still zero for rows that skipped the lookup above.
                    if (vParams.bMoveinX_CSV)
                        hashmoveInLine.sProfitCenter = _BarcodesRepo.GetProfitCenter(_iInvoiceItemId, iBranchId, iSalesSegment, iRoomId, iRefType, iParentBarcodeId);

                    hashmoveInLine.sRef2 = sRef2;


                    if (!vParams.bDosYomanZar)
                    {
                        if (eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit)
                        {
                            hashmoveInLine.dtRef1 = Convert.ToDateTime(dr["dtDate"]);
                        }
                        else
                        {
                            hashmoveInLine.dtRef1 = _Params.bTreatdtValueAsdtDoc ? Convert.ToDateTime(_drHeader[i]["dtValue"]) : Convert.ToDateTime(_drHeader[i]["dtCreated"]);
                        }
                    }

                    // Book date: deposits use dtDate; receipts prefer the row's dtValue, which
                    // FillLines may have set per payment, and fall back to the header's; invoices
                    // use the header's dtValue. If anything here throws, the header's dtCreated is
                    // used.
                    try
                    {
                        if (eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit)
                        {
                            dtBookDate = Convert.ToDateTime(dr["dtDate"]);
                        }
                        else
                        {
                            if (eInvoiceType == eInvoiceType_t.Reciept)
                            {
                                dtBookDate = Convert.ToDateTime(_drHeader[i]["dtValue"]);
                                try
                                {
                                    dtBookDate = Convert.ToDateTime(dr["dtValue"]);
                                }
                                catch
                                {
                                    dtBookDate = Convert.ToDateTime(_drHeader[i]["dtValue"]);
                                }
                            }
                            else
                            {
                                dtBookDate = Convert.ToDateTime(_drHeader[i]["dtValue"]);
                            }
                        }
                    }
                    catch
                    {
                        dtBookDate = Convert.ToDateTime(_drHeader[i]["dtCreated"]);
                    }
                    hashmoveInLine.dtValue = dtBookDate;

                    // The currency code is read from the row again; the local iCurrency already
                    // holds the same value.
                    hashmoveInLine.iCurrency = Convert.ToInt16(dr["iCurrency"]);

                    sDetails = "";
                    // Outside one-line mode the description is the client name cut to 9 characters
                    // (DOS) or 20 (otherwise), trimmed and optionally reversed, then "-" and as
                    // much of the end of the line description as fits in 22 or 50 characters in
                    // total.
                    if (!bHashOneInvLine)
                    {
                        string sClientName = (eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit) ? "" : _drHeader[i]["sClientName"].ToString();
                        string sLineDesc = (eMoveIn_LineType == eMoveIn_LineType_t.Invoice) ? dr["sLineDesc"].ToString() : "";

                        if (vParams.bHashDos)
                        {
                            if (sClientName.Length > 9)
                            {
                                sDetails += sClientName.Substring(0, 9);
                            }
                            else
                            {
                                sDetails += sClientName;
                            }
                            sDetails = vParams.bReverseHeb ? CStr.ReverseHeb(sDetails.Trim()) : sDetails.Trim();
                            sDetails += "-";

                            // Example in DOS mode: client "Cohen" gives "Cohen-" of 6 characters,
                            // leaving 16, so a 20-character description contributes its last 16
                            // characters. The start of a long description is dropped, not its end.
                            if (sLineDesc.Length > (22 - sDetails.Length))
                            {
                                sDetails += vParams.bReverseHeb ? CStr.ReverseHeb(sLineDesc.Substring(sLineDesc.Length - (22 - sDetails.Length), 22 - sDetails.Length)) : sLineDesc.Substring(sLineDesc.Length - (22 - sDetails.Length), 22 - sDetails.Length);
                            }
                            else
                            {
                                sDetails += vParams.bReverseHeb ? CStr.ReverseHeb(sLineDesc) : sLineDesc;
                            }
                        }
                        else
                        {
                            if (sClientName.Length > 20)
                            {
                                sDetails += sClientName.Substring(0, 20);
                            }
                            else
                            {
                                sDetails += sClientName;
                            }
                            sDetails = vParams.bReverseHeb ? CStr.ReverseHeb(sDetails.Trim()) : sDetails.Trim();
                            sDetails += "-";
                            if (sLineDesc.Length > (50 - sDetails.Length))
                            {
                                sDetails += vParams.bReverseHeb ? CStr.ReverseHeb(sLineDesc.Substring(sLineDesc.Length - (50 - sDetails.Length), 50 - sDetails.Length)) : sLineDesc.Substring(sLineDesc.Length - (50 - sDetails.Length), 50 - sDetails.Length);
                            }
                            else
                            {
                                sDetails += vParams.bReverseHeb ? CStr.ReverseHeb(sLineDesc) : sLineDesc;
                            }
                        }
                    }
                    else
                    {
                        // In one-line mode receipts are described by tender: tender 3 by card type
                        // taken from the first character of sDetails (1 when that fails), with
                        // Hebrew names for types 1 to 4 and 6, the digit itself for 5 and other
                        // types, and the header's creation date appended; tenders 1, 2 and 4 get a
                        // Hebrew word; other tenders leave the description empty.
                        if (eMoveIn_LineType == eMoveIn_LineType_t.Reciept)
                        {
                            short iTenderTypeID;
                            string sCheckNo;
                            string sDesc = "";
                            sCheckNo = dr["sDetails"].ToString();
                            iTenderTypeID = Convert.ToInt16(dr["iTenderId"]);
                            switch (iTenderTypeID)
                            {
                                case 3:
                                    try
                                    {
                                        iCCType = Convert.ToInt16(sCheckNo.Substring(0, 1));
                                    }
                                    catch
                                    {
                                        iCCType = 1;
                                    }
                                    switch (iCCType)
                                    {
                                        case 1:
                                            sDesc = "מסטר כארד";
                                            sDetails = vParams.bReverseHeb ? CStr.ReverseHeb(sDesc) : sDesc; ;
                                            break;
                                        case 2:
                                            sDesc = "ויזה";
                                            sDetails = vParams.bReverseHeb ? CStr.ReverseHeb(sDesc) : sDesc; ;
                                            break;
                                        case 3:
                                            sDesc = "דיינרס";
                                            sDetails = vParams.bReverseHeb ? CStr.ReverseHeb(sDesc) : sDesc; ;
                                            break;
                                        case 4:
                                            sDesc = "אמקס";
                                            sDetails = vParams.bReverseHeb ? CStr.ReverseHeb(sDesc) : sDesc; ;
                                            break;
                                        case 5:
                                            sDetails = "5";
                                            break;
                                        case 6:
                                            sDesc = "לאומי כארד";
                                            sDetails = vParams.bReverseHeb ? CStr.ReverseHeb(sDesc) : sDesc; ;
                                            break;
                                        default:
                                            sDetails = iCCType.ToString();
                                            break;
                                    }
                                    sDetails = sDetails + " - " + Convert.ToDateTime(_drHeader[i]["dtCreated"]).ToShortDateString();
                                    break;
                                case 1:
                                    sDesc = "מזומן";
                                    sDetails = vParams.bReverseHeb ? CStr.ReverseHeb(sDesc) : sDesc; ;
                                    break;
                                case 2:
                                    sDesc = "שיק";
                                    sDetails = vParams.bReverseHeb ? CStr.ReverseHeb(sDesc) : sDesc; ;
                                    break;
                                case 4:
                                    sDesc = "ה. בנקאית";
                                    sDetails = vParams.bReverseHeb ? CStr.ReverseHeb(sDesc) : sDesc; ;
                                    break;
                            }
                        }
                        else
                        {
                            // Invoice and deposit rows in one-line mode get a fixed Hebrew word;
                            // non-deposit rows also get the client name, when there is one, and
                            // the header's creation date.
                            string sDesc = "הכנסה";
                            sDetails = vParams.bReverseHeb ? CStr.ReverseHeb(sDesc) : sDesc;

                            string sClientName = "";
                            if (eMoveIn_LineType != eMoveIn_LineType_t.BantDeposit)
                            {
                                sClientName = _drHeader[i]["sClientName"].ToString();
                                if (sClientName == null) sClientName = "";

                                if (vParams.bReverseHeb)
                                    sClientName = CStr.ReverseHeb(sClientName);
                                if (sClientName.Length > 0)
                                {
                                    sDetails += " - " + sClientName;
                                }
                                sDetails = sDetails + " - " + Convert.ToDateTime(_drHeader[i]["dtCreated"]).ToShortDateString();
                            }
                        }
                    }

                    hashmoveInLine.sDetails = sDetails;

                    sIncomeAcc = "";
                    sAccKupa = "";
                    iTenderId = 0;
                    iCCType = 0;
                    sCCNo = "";
                    // Reference values are re-read from the invoice row for the account lookups
                    // below. This overrides the parent-room values used for the profit center and
                    // the zeros left by one-line mode, so income accounts are found by the row's
                    // own item key and room.
                    switch (eMoveIn_LineType)
                    {
                        case eMoveIn_LineType_t.Invoice:
                            {
                                iRefType = Convert.ToInt16(dr["iRefType"]);
                                iParentBarcodeId = Convert.ToInt32(dr["iItemInternalKey"]);
                                iRoomId = Convert.ToInt16(dr["iRefRoomId"]);
                                break;
                            }
                        case eMoveIn_LineType_t.Reciept:
                            {
                                iTenderId = Convert.ToInt16(dr["iTenderId"]);
                                // The card type is the first digit of sDetails; 1 is used when
                                // that fails.
                                if (iTenderId == (short)eTenderType_t.CreditCard)
                                {
                                    sCCNo = dr["sDetails"].ToString();
                                    try
                                    {
                                        iCCType = Convert.ToInt16(sCCNo.Substring(0, 1));
                                    }
                                    catch
                                    {
                                        iCCType = 1;
                                    }
                                }
                                break;
                            }
                        case eMoveIn_LineType_t.BantDeposit:
                            iTenderId = Convert.ToInt16(dr["iTenderId"]);
                            break;
                    }

                    // Invoice amounts: a positive discount percent reduces a positive amount, e.g.
                    // 200 with 10 becomes 180; foreign lines are multiplied by the exchange rate,
                    // e.g. 180 at 3.5 becomes 630; the VAT-free part is amount / (1 + cVat/100),
                    // e.g. 630 at 17 gives about 538.46 and VAT about 91.54. cVat 100 books the
                    // whole amount as VAT. The ToString("") round trips keep full precision;
                    // rounding to cents happens later with "N2". Receipts and deposits carry no
                    // VAT and are not multiplied by the rate.
                    switch (eMoveIn_LineType)
                    {
                        case eMoveIn_LineType_t.Invoice:
                            cVat = Convert.ToDecimal(dr["cVat"]);
                            cLineAmount = Convert.ToDecimal(dr["cLineAmount"]);
                            dFinalLineDiscount = Convert.ToDecimal(dr["cDiscount"]);
                            if (cLineAmount > 0 && dFinalLineDiscount > 0)
                            {
                                cLineAmount = cLineAmount - (cLineAmount * dFinalLineDiscount) / 100;
                            }

                            if (iCurrency > 0)
                            {
                                cLineAmount *= dExcange;
                            }

                            if (cVat == 100)
                            {
                                cLineAmountVatExcluded = decimal.Zero;
                            }
                            else if (cVat > decimal.Zero)
                            {
                                cLineAmountVatExcluded = cLineAmount / (decimal.One + cVat / Convert.ToDecimal(100));
                            }
                            else
                            {
                                cLineAmountVatExcluded = cLineAmount;
                            }

                            cLineAmount = Convert.ToDecimal(cLineAmount.ToString(""));
                            cLineAmountVatExcluded = Convert.ToDecimal(cLineAmountVatExcluded.ToString(""));
                            cLinecVat = Convert.ToDecimal((cLineAmount - cLineAmountVatExcluded).ToString(""));
                            break;
                        case eMoveIn_LineType_t.Reciept:
                        case eMoveIn_LineType_t.BantDeposit:
                            cLinecVat = decimal.Zero;
                            cLineAmount = Convert.ToDecimal(dr["cLineAmount"]);
                            cLineAmountVatExcluded = cLineAmount;
                            break;
                        default:
                            cLineAmount = decimal.Zero;
                            break;
                    }
                    // A negative amount marks the line as reversed; FillLines and the move-type
                    // choice at the end read this flag.
                    if (cLineAmount < decimal.Zero)
                    {
                        hashmoveInLine.bStorno = true;
                    }

                    // Assigns accounts. For invoices and credit invoices with a VAT-paying client,
                    // a positive amount debits the client (slot 1, or slot 2 with bAccMain_NoVat)
                    // and credits income with the VAT-free part and the VAT account with the VAT;
                    // a negative amount mirrors this with absolute values. Storno invoices use the
                    // opposite sides. Without VAT the income account takes the VAT-free part and
                    // no VAT slot is filled. Receipts debit the cash-box account and credit the
                    // client, or the reverse for negative amounts.
                    if (eMoveIn_LineType == eMoveIn_LineType_t.Invoice || eMoveIn_LineType == eMoveIn_LineType_t.Reciept)
                    {
                        switch (eInvoiceType)
                        {
                            case eInvoiceType_t.Invoice:
                            case eInvoiceType_t.InvoiceCredit:
                                if (!bClientNoVat)
                                {
                                    // The income account comes from the barcode repository first,
                                    // then from the configured income account for the client's VAT
                                    // status; if both are empty the line is marked invalid with a
                                    // Hebrew message, which here replaces sErrMsg while the other
                                    // branches append to it.
                                    sIncomeAcc = _BarcodesRepo.GetIncomeAcc(iInvoiceItemId, iBranchId, iSalesSegment, iRoomId, iRefType, iParentBarcodeId, bClientNoVat);
                                    if (sIncomeAcc.Length == 0)
                                    {
                                        sIncomeAcc = bClientNoVat ? sAccIncome_NoNeedVat : sAccIncome_MustVat;
                                        if (sIncomeAcc.Length == 0)
                                        {
                                            bValid = false;
                                            sErrMsg = iInvoiceId.ToString() + ": חשבון הכנסות -  אינו מוגדר";
                                        }
                                    }

                                    if (cLineAmount > 0)
                                    {
                                        if (!bAccMain_NoVat)
                                        {
                                            // TryGetClientAcc returns false only when
                                            // sHashClientId is not a whole number; the break
                                            // leaves the switch with the line marked invalid and
                                            // an English message naming the invoice, which
                                            // replaces sErrMsg.
                                            if (!TryGetClientAcc(i, iBuisnessItemId, bClientNoVat, iSalesSegment, iResItemId, out sAccDebit1))
                                            {
                                                sErrMsg = "Invoice:" + sInvoiceNo + ", HashClientId is too long: " + _drHeader[i]["sHashClientId"].ToString().Trim();
                                                bValid = false;
                                                break;
                                            }
                                            cAccDebit1 = cLineAmount;
                                        }
                                        else
                                        {
                                            if (!TryGetClientAcc(i, iBuisnessItemId, bClientNoVat, iSalesSegment, iResItemId, out sAccDebit2))
                                            {
                                                sErrMsg = "Invoice:" + sInvoiceNo + ", HashClientId is too long: " + _drHeader[i]["sHashClientId"].ToString().Trim();
                                                bValid = false;
                                                break;
                                            }
                                            cAccDebit2 = cLineAmount;
                                        }
                                        sAccCredit1 = sIncomeAcc;
                                        cAccCredit1 = cLineAmountVatExcluded;
                                        sAccCredit2 = sAccVat;
                                        cAccCredit2 = cLinecVat;
                                    }
                                    else
                                    {
                                        if (!bAccMain_NoVat)
                                        {
                                            // Here GetClientAcc is used instead; with a
                                            // non-numeric sHashClientId it throws, and the outer
                                            // catch turns that into a null result carrying the
                                            // exception message.
                                            sAccCredit1 = GetClientAcc(i, iBuisnessItemId, bClientNoVat, iSalesSegment, iResItemId);
                                            cAccCredit1 = Math.Abs(cLineAmount);
                                        }
                                        else
                                        {
                                            sAccCredit2 = GetClientAcc(i, iBuisnessItemId, bClientNoVat, iSalesSegment, iResItemId);
                                            cAccCredit2 = Math.Abs(cLineAmount);
                                        }
                                        sAccDebit1 = sIncomeAcc;
                                        cAccDebit1 = Math.Abs(cLineAmountVatExcluded);
                                        sAccDebit2 = sAccVat;
                                        cAccDebit2 = Math.Abs(cLinecVat);
                                    }
                                }
                                else
                                {
                                    sIncomeAcc = _BarcodesRepo.GetIncomeAcc(iInvoiceItemId, iBranchId, iSalesSegment, iRoomId, iRefType, iParentBarcodeId, bClientNoVat);
                                    if (sIncomeAcc.Length == 0)
                                    {
                                        sIncomeAcc = bClientNoVat ? sAccIncome_NoNeedVat : sAccIncome_MustVat;
                                        if (sIncomeAcc.Length == 0)
                                        {
                                            bValid = false;
                                            sErrMsg = sErrMsg + iInvoiceId.ToString() + ": חשבון הכנסות -  אינו מוגדר";
                                        }
                                    }

                                    if (cLineAmount > 0)
                                    {
                                        // For clients without VAT the client goes to debit2 when
                                        // bAccMain_NoVat is off and the client account mode is 0;
                                        // otherwise to debit1.
                                        if (!bAccMain_NoVat && (int)eClientAccMode == 0)
                                        {
                                            sAccDebit2 = GetClientAcc(i, iBuisnessItemId, bClientNoVat, iSalesSegment, iResItemId);
                                            cAccDebit2 = cLineAmount;
                                        }
                                        else
                                        {
                                            sAccDebit1 = GetClientAcc(i, iBuisnessItemId, bClientNoVat, iSalesSegment, iResItemId);
                                            cAccDebit1 = cLineAmount;
                                        }
                                        sAccCredit1 = sIncomeAcc;
                                        cAccCredit1 = cLineAmountVatExcluded;
                                    }
                                    else
                                    {
                                        // A negative no-VAT line credits the client in slot 1 and
                                        // debits income in slot 2.
                                        sAccCredit1 = GetClientAcc(i, iBuisnessItemId, bClientNoVat, iSalesSegment, iResItemId);
                                        cAccCredit1 = Math.Abs(cLineAmount);
                                        sAccDebit2 = sIncomeAcc;
                                        cAccDebit2 = Math.Abs(cLineAmountVatExcluded);
                                    }
                                }
                                break;

                            // Storno invoices book the reverse of an invoice: a positive amount
                            // credits the client and debits income and VAT; a negative one debits
                            // the client and credits income and VAT, all as absolute values.
                            case eInvoiceType_t.StornoInvoice:
                                if (!bClientNoVat)
                                {
                                    if (cLineAmount > 0)
                                    {
                                        sAccCredit1 = GetClientAcc(i, iBuisnessItemId, bClientNoVat, iSalesSegment, iResItemId);
                                        cAccCredit1 = cLineAmount;

                                        sIncomeAcc = _BarcodesRepo.GetIncomeAcc(iInvoiceItemId, iBranchId, iSalesSegment, iRoomId, iRefType, iParentBarcodeId, bClientNoVat);
                                        if (sIncomeAcc.Length == 0)
                                        {
                                            sIncomeAcc = bClientNoVat ? sAccIncome_NoNeedVat : sAccIncome_MustVat;
                                            if (sIncomeAcc.Length == 0)
                                            {
                                                bValid = false;
                                                sErrMsg = sErrMsg + iInvoiceId.ToString() + ": חשבון הכנסות -  אינו מוגדר";
                                            }
                                        }
                                        sAccDebit1 = sIncomeAcc;
                                        cAccDebit1 = cLineAmountVatExcluded;
                                        sAccDebit2 = sAccVat;
                                        cAccDebit2 = cLinecVat;
                                    }
                                    else
                                    {
                                        sAccDebit1 = GetClientAcc(i, iBuisnessItemId, bClientNoVat, iSalesSegment, iResItemId);
                                        cAccDebit1 = Math.Abs(cLineAmount);

                                        sIncomeAcc = _BarcodesRepo.GetIncomeAcc(iInvoiceItemId, iBranchId, iSalesSegment, iRoomId, iRefType, iParentBarcodeId, bClientNoVat);
                                        if (sIncomeAcc.Length == 0)
                                        {
                                            sIncomeAcc = bClientNoVat ? sAccIncome_NoNeedVat : sAccIncome_MustVat;
                                            if (sIncomeAcc.Length == 0)
                                            {
                                                bValid = false;
                                                sErrMsg = sErrMsg + iInvoiceId.ToString() + ": חשבון הכנסות -  אינו מוגדר";
                                            }
                                        }
                                        sAccCredit1 = sIncomeAcc;
                                        cAccCredit1 = Math.Abs(cLineAmountVatExcluded);
                                        sAccCredit2 = sAccVat;
                                        cAccCredit2 = Math.Abs(cLinecVat);
                                    }
                                }
                                else
                                {
                                    if (cLineAmount > 0)
                                    {
                                        sAccCredit1 = GetClientAcc(i, iBuisnessItemId, bClientNoVat, iSalesSegment, iResItemId);
                                        cAccCredit1 = cLineAmount;

                                        sIncomeAcc = _BarcodesRepo.GetIncomeAcc(iInvoiceItemId, iBranchId, iSalesSegment, iRoomId, iRefType, iParentBarcodeId, bClientNoVat);
                                        if (sIncomeAcc.Length == 0)
                                        {
                                            sIncomeAcc = bClientNoVat ? sAccIncome_NoNeedVat : sAccIncome_MustVat;
                                            if (sIncomeAcc.Length == 0)
                                            {
                                                bValid = false;
                                                sErrMsg = sErrMsg + iInvoiceId.ToString() + ": חשבון הכנסות -  אינו מוגדר";
                                            }
                                        }
                                        sAccDebit1 = sIncomeAcc;
                                        cAccDebit1 = cLineAmountVatExcluded;
                                    }
                                    else
                                    {
                                        sAccDebit1 = GetClientAcc(i, iBuisnessItemId, bClientNoVat, iSalesSegment, iResItemId);
                                        cAccDebit1 = Math.Abs(cLineAmount);

                                        sIncomeAcc = _BarcodesRepo.GetIncomeAcc(iInvoiceItemId, iBranchId, iSalesSegment, iRoomId, iRefType, iParentBarcodeId, bClientNoVat);
                                        if (sIncomeAcc.Length == 0)
                                        {
                                            sIncomeAcc = bClientNoVat ? sAccIncome_NoNeedVat : sAccIncome_MustVat;
                                            if (sIncomeAcc.Length == 0)
                                            {
                                                bValid = false;
                                                sErrMsg = sErrMsg + iInvoiceId.ToString() + ": חשבון הכנסות -  אינו מוגדר";
                                            }
                                        }
                                        sAccCredit1 = sIncomeAcc;
                                        cAccCredit1 = Math.Abs(cLineAmountVatExcluded);
                                    }
                                }
                                break;

                            case eInvoiceType_t.Reciept:
                                // Receipts use the cash-box account for the branch, tender,
                                // currency and card type; when none is set the line is invalid and
                                // the message names the tender kind and whether the currency is
                                // local (code 0) or foreign.
                                sAccKupa = GetAccKupa(iInvoiceItemId, iResItemId, iTenderId, Convert.ToInt16(dr["iCurrency"]), iCCType);
                                if (sAccKupa.Length == 0)
                                {
                                    bValid = false;
                                    string sSubject = "";
                                    switch (iTenderId)
                                    {
                                        case 1:
                                            sSubject += "מזומן";
                                            break;
                                        case 2:
                                            sSubject += "שיקים";
                                            break;
                                        case 3:
                                            sSubject += "כ. אשראי";
                                            break;
                                        case 4:
                                            sSubject += "העבר בנקאית";
                                            break;
                                        default:
                                            sSubject += "סוג תשלום לא ידוע";
                                            break;
                                    }
                                    if (Convert.ToInt16(dr["iCurrency"]) == 0)
                                    {
                                        sSubject += " שקלי";
                                    }
                                    else
                                    {
                                        sSubject += " מטבע חוץ";
                                    }

                                    sErrMsg = sErrMsg + iInvoiceId.ToString() + ": חשבון קופה אינו מוגדר" + "\n" + sSubject;
                                }

                                // A zero amount takes this branch too, producing zero amounts on
                                // both sides.
                                if (cLineAmount >= decimal.Zero)
                                {
                                    sAccDebit1 = sAccKupa;
                                    cAccDebit1 = cLineAmount;
                                    sAccCredit1 = GetClientAcc(i, iBuisnessItemId, bClientNoVat, iSalesSegment, iResItemId);
                                    cAccCredit1 = cLineAmount;

                                    // Withholding tax grosses up the client credit. Example: 90
                                    // received with 10 percent gives credit1 90 / (1 - 0.10) =
                                    // 100.00 and debit2 10.00 on sAcc_NikuyMasBamakor; an empty
                                    // account there marks the line invalid.
                                    decimal dBamakorPercent = decimal.Zero;
                                    try
                                    {
                                        dBamakorPercent = Convert.ToDecimal(dr["cNikuyMasBamakorPercent"]);
                                    }
                                    catch { }
                                    if (dBamakorPercent > decimal.Zero)
                                    {
                                        cAccCredit1 = Math.Round(cLineAmount / (decimal.One - dBamakorPercent / 100), 2);
                                        cAccDebit2 = cAccCredit1 - cAccDebit1;
                                        sAccDebit2 = vParams.sAcc_NikuyMasBamakor;
                                        if (vParams.sAcc_NikuyMasBamakor.Length == 0)
                                        {
                                            bValid = false;
                                            sErrMsg = sErrMsg + iInvoiceId.ToString() + ": חשבון ניכוי מס במקור -  אינו מוגדר";
                                        }
                                    }
                                }
                                else
                                {
                                    // Negative receipts are flipped to positive with the sides
                                    // swapped: the cash box is credited and the client debited.
                                    // The withholding percent is read from the header row here,
                                    // not from the tender row.
                                    cLineAmount *= decimal.MinusOne;
                                    sAccCredit1 = sAccKupa;
                                    cAccCredit1 = cLineAmount;
                                    sAccDebit1 = GetClientAcc(i, iBuisnessItemId, bClientNoVat, iSalesSegment, iResItemId);
                                    cAccDebit1 = cLineAmount;

                                    decimal dBamakorPercent = decimal.Zero;
                                    try
                                    {
                                        dBamakorPercent = Convert.ToDecimal(_drHeader[i]["cNikuyMasBamakorPercent"]);
                                    }
                                    catch { }
                                    if (dBamakorPercent > decimal.Zero)
                                    {
                                        cAccDebit1 = Math.Round(cLineAmount / (decimal.One - dBamakorPercent / 100), 2);
                                        cAccCredit2 = cAccDebit1 - cAccCredit1;
                                        sAccCredit2 = vParams.sAcc_NikuyMasBamakor;
                                        if (vParams.sAcc_NikuyMasBamakor.Length == 0)
                                        {
                                            bValid = false;
                                            sErrMsg = sErrMsg + iInvoiceId.ToString() + ": חשבון ניכוי מס במקור -  אינו מוגדר";
                                        }
                                    }
                                }
                                break;
                        }

                        // Each amount is rounded to two decimals through the "N2" format and
                        // parsed back with the same culture, whose parse accepts the group
                        // separators that N2 writes.
                        cAccDebit1 = Convert.ToDecimal(cAccDebit1.ToString("N2"));
                        cAccDebit2 = Convert.ToDecimal(cAccDebit2.ToString("N2"));
                        cAccCredit1 = Convert.ToDecimal(cAccCredit1.ToString("N2"));
                        cAccCredit2 = Convert.ToDecimal(cAccCredit2.ToString("N2"));

                        // A gap below 1 between the debit and credit totals goes into whichever
                        // second slot is in use, credit2 first. Example: debit1 100.00 against
                        // credit1 85.47 and credit2 14.54 makes credit2 14.53. Larger gaps, or
                        // lines with neither second slot above zero, are left as they are.
                        if (cAccDebit1 + cAccDebit2 != cAccCredit1 + cAccCredit2)
                        {
                            if (Math.Abs(cAccDebit1 + cAccDebit2 - (cAccCredit1 + cAccCredit2)) < decimal.One)
                            {
                                if (cAccCredit2 > decimal.Zero)
                                {
                                    cAccCredit2 = cAccDebit1 + cAccDebit2 - cAccCredit1;
                                }
                                else if (cAccDebit2 > decimal.Zero)
                                {
                                    cAccDebit2 = cAccCredit1 + cAccCredit2 - cAccDebit1;
                                }
                            }
                        }
                    }
                    else if (eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit)
                    {
                        // Deposits move money between the configured bank cash box and the
                        // tender's cash-box account. Storno and receipt-credit types credit the
                        // bank and debit the tender account with the amount's sign flipped; every
                        // other type debits the bank and credits the tender account.
                        string sBankKupa = _Params.sBankKupa;
                        if (sBankKupa == null)
                            sBankKupa = "";
                        if (sBankKupa.Length == 0)
                        {
                            bValid = false;
                            sErrMsg = sErrMsg + iInvoiceId.ToString() + ": חשבון קופת בנק -  אינו מוגדר";
                        }

                        switch (eInvoiceType)
                        {
                            case eInvoiceType_t.StornoInvoice:
                            case eInvoiceType_t.RecieptCredit:
                                cLineAmount *= decimal.MinusOne;
                                sAccCredit1 = sBankKupa.Trim();
                                sAccKupa = GetAccKupa(iInvoiceItemId, iResItemId, iTenderId, Convert.ToInt16(dr["iCurrency"]), iCCType);
                                sAccDebit1 = sAccKupa.Trim();
                                break;
                            default:
                                sAccDebit1 = sBankKupa.Trim();
                                sAccKupa = GetAccKupa(iInvoiceItemId, iResItemId, iTenderId, Convert.ToInt16(dr["iCurrency"]), iCCType);
                                sAccCredit1 = sAccKupa.Trim();
                                break;
                        }
                        // Both slot-1 amounts get the same value, and deposit lines skip the
                        // rounding and gap-closing step applied to invoices and receipts.
                        cAccCredit1 = cAccDebit1 = cLineAmount;
                    }

                    bAccHMainFlag = false;
                    // With bDorvabex, a lone debit2 account moves to debit1. Its amount moves only
                    // at bAccHMainFlag below, after the foreign amounts are computed from the old
                    // slots.
                    if (bDorvabex && sAccDebit2.Length > 0 && sAccDebit1.Length == 0)
                    {
                        sAccDebit1 = sAccDebit2;
                        sAccDebit2 = "";
                        bAccHMainFlag = true;
                    }
                    // Account numbers are trimmed and cut to their first 8 characters, e.g.
                    // "123456789" becomes "12345678".
                    sAccCredit1 = sAccCredit1.Trim();
                    sAccCredit2 = sAccCredit2.Trim();
                    sAccDebit1 = sAccDebit1.Trim();
                    sAccDebit2 = sAccDebit2.Trim();

                    if (sAccCredit1.Length > 8)
                    {
                        sAccCredit1 = sAccCredit1.Substring(0, 8);
                    }

                    if (sAccCredit2.Length > 8)
                    {
                        sAccCredit2 = sAccCredit2.Substring(0, 8);
                    }

                    if (sAccDebit1.Length > 8)
                    {
                        sAccDebit1 = sAccDebit1.Substring(0, 8);
                    }

                    if (sAccDebit2.Length > 8)
                    {
                        sAccDebit2 = sAccDebit2.Substring(0, 8);
                    }

                    // Foreign amounts are the local amounts divided by the rate for foreign lines,
                    // e.g. 630 at 3.5 gives 180; local lines copy the local amounts. They are then
                    // rounded with "N2" and any gap below 1 is closed by the same rule as the
                    // local amounts.
                    decimal dRate = iCurrency > 0 ? (dExcange == decimal.Zero ? decimal.One : dExcange) : decimal.One;
                    dAccDebit1 = cAccDebit1 / dRate;
                    dAccDebit2 = cAccDebit2 / dRate;
                    dAccCredit1 = cAccCredit1 / dRate;
                    dAccCredit2 = cAccCredit2 / dRate;

                    dAccDebit1 = Convert.ToDecimal(dAccDebit1.ToString("N2"));
                    dAccDebit2 = Convert.ToDecimal(dAccDebit2.ToString("N2"));
                    dAccCredit1 = Convert.ToDecimal(dAccCredit1.ToString("N2"));
                    dAccCredit2 = Convert.ToDecimal(dAccCredit2.ToString("N2"));
                    if (dAccDebit1 + dAccDebit2 != dAccCredit1 + dAccCredit2)
                    {
                        if (Math.Abs(dAccDebit1 + dAccDebit2 - (dAccCredit1 + dAccCredit2)) < decimal.One)
                        {
                            if (dAccCredit2 > decimal.Zero)
                            {
                                dAccCredit2 = dAccDebit1 + dAccDebit2 - dAccCredit1;
                            }
                            else if (dAccDebit2 > decimal.Zero)
                            {
                                dAccDebit2 = dAccCredit1 + dAccCredit2 - dAccDebit1;
                            }
                        }
                    }

                    // The debit2 amounts, local and foreign, replace whatever debit1 held,
                    // completing the move of the lone debit2 account.
                    if (bAccHMainFlag)
                    {
                        cAccDebit1 = cAccDebit2;
                        cAccDebit2 = decimal.Zero;
                        dAccDebit1 = dAccDebit2;
                        dAccDebit2 = decimal.Zero;
                    }
                    hashmoveInLine.sAccDebit1 = sAccDebit1;
                    hashmoveInLine.sAccDebit2 = sAccDebit2;
                    hashmoveInLine.sAccCredit1 = sAccCredit1;
                    hashmoveInLine.sAccCredit2 = sAccCredit2;
                    ////
                    hashmoveInLine.cAccDebit1 = cAccDebit1;
                    hashmoveInLine.cAccDebit2 = cAccDebit2;
                    hashmoveInLine.cAccCredit1 = cAccCredit1;
                    hashmoveInLine.cAccCredit2 = cAccCredit2;
                    //////
                    hashmoveInLine.cAccDebit1_Forign = dAccDebit1;
                    hashmoveInLine.cAccDebit2_Forign = dAccDebit2;
                    hashmoveInLine.cAccCredit1_Forign = dAccCredit1;
                    hashmoveInLine.cAccCredit2_Forign = dAccCredit2;


                    // Only the non-DOS format fills dtValue3, sRef3 and dQty. dtValue3 is the
                    // deposit date for deposits and otherwise the header's dtOrderCreated, falling
                    // back to dtCreated.
                    if (!vParams.bHashDos)
                    {
                        try
                        {
                            if (eMoveIn_LineType == eMoveIn_LineType_t.BantDeposit)
                            {
                                hashmoveInLine.dtValue3 = Convert.ToDateTime(dr["dtDate"]);
                            }
                            else
                            {
                                hashmoveInLine.dtValue3 = Convert.ToDateTime(_drHeader[i]["dtOrderCreated"]);
                            }
                        }
                        catch
                        {
                            hashmoveInLine.dtValue3 = Convert.ToDateTime(_drHeader[i]["dtCreated"]);
                        }

                        // With bRef3_iRoomId the third reference is the room name for the row's
                        // iRefRoomId, or empty; without it, the order id from the row for invoices
                        // and from the header for other rows, left unset if that fails.
                        if (vParams.bRef3_iRoomId)
                        {
                            short iRoomId1 = 0;
                            try
                            {
                                iRoomId1 = Convert.ToInt16(dr["iRefRoomId"]);
                            }
                            catch { }
                            string sRoomName = "";
                            if (iRoomId1 > 0)
                            {
                                // The room-name table is built once and kept on the shared
                                // _Params, keyed "itemId~roomId" over every item in _Items.lst,
                                // with one dsRooms query per item. Lookups use the branch id as
                                // the item id. A repeated key makes Add throw, and the outer catch
                                // then returns null.
                                if (vParams.lstRoomsNames == null)
                                {
                                    vParams.lstRoomsNames = new Dictionary<string, string>();

                                    foreach (CItemStruct item in _Items.lst)
                                    {
                                        DataSet ds = _DBInterface.dsRooms(item.Item.iItemId);
                                        for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                                        {
                                            vParams.lstRoomsNames.Add(ds.Tables[0].Rows[j]["iItemId"].ToString() + "~" + ds.Tables[0].Rows[j]["iRoomId"].ToString(), ds.Tables[0].Rows[j]["sRoomName"].ToString());
                                        }
                                    }
                                }
                                if (vParams.lstRoomsNames.ContainsKey(iBranchId.ToString() + "~" + iRoomId1.ToString()))
                                {
                                    sRoomName = vParams.lstRoomsNames[iBranchId.ToString() + "~" + iRoomId1.ToString()];
                                }
                            }
                            hashmoveInLine.sRef3 = sRoomName;
                        }
                        else
                        {
                            try
                            {
                                hashmoveInLine.sRef3 = eMoveIn_LineType == eMoveIn_LineType_t.Invoice ? Convert.ToInt32(dr["iOrderId"]).ToString() : Convert.ToInt32(_drHeader[i]["iOrderId"]).ToString();
                            }
                            catch
                            {
                            }
                        }
                        // Quantity is the invoice row's iQty; receipts and deposits get 0.
                        hashmoveInLine.dQty = eMoveIn_LineType == eMoveIn_LineType_t.Invoice ? Convert.ToDecimal(dr["iQty"]) : decimal.Zero;
                    }
                    // With bEshkol_MoveType_ForeachLine, reversed lines get their own move type:
                    // types 2 and 3 for reversed invoice lines, and types 0 and 1 for reversed
                    // storno lines. Which one is used depends on the client's VAT status.
                    if (vParams.bEshkol_MoveType_ForeachLine && eMoveIn_LineType == eMoveIn_LineType_t.Invoice)
                    {
                        // The replacement types come from _Params and override the type chosen
                        // earlier by Get_MoveType.
                        if (hashmoveInLine.iInvoiceType == 0 && hashmoveInLine.bStorno)
                        {
                            if (!bClientNoVat)
                            {
                                hashmoveInLine.sMoveType = vParams.sHashMoveType_2;
                            }
                            else
                            {
                                hashmoveInLine.sMoveType = vParams.sHashMoveType_3;
                            }
                        }
                        else if (hashmoveInLine.iInvoiceType == 3 && hashmoveInLine.bStorno)
                        {
                            if (!bClientNoVat)
                            {
                                hashmoveInLine.sMoveType = vParams.sHashMoveType_0;
                            }
                            else
                            {
                                hashmoveInLine.sMoveType = vParams.sHashMoveType_1;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception gives a null line and replaces sErrMsg with the exception's
                    // message.
                    hashmoveInLine = null;
                    bValid = false;
                    sErrMsg = ex.Message;
                }
                // Lines with a missing account reach here fully built and are still discarded.
                if (!bValid)
                {
                    return null;
                }
                return hashmoveInLine;
            }
            /// <summary>
            /// Resolves the client account for a header. Account mode 0, or a header without a
            /// client id, uses the general account from GetAccClient. EachClientGetsAccount uses
            /// the client id plus iAddNumberToClientId. Otherwise a blank sHashClientId falls back
            /// to the general account, and any other value must parse as an integer: " 00123 "
            /// gives "123" with leading zeros dropped, while "12A" returns false with sAcc empty.
            /// </summary>
            private bool TryGetClientAcc(int iHeaderKey, short iBuisnessItemId, bool bClientNoVat, short iSalesSegment, short iBranchId, out string sAcc)
            {
                CBookKeepingExportParams vParams = _Params;
                sAcc = "";
                if ((int)vParams.eClientAcc_Mode == 0 || Convert.ToInt32(_drHeader[iHeaderKey]["iClientId"]) == 0)
                {
                    sAcc = GetAccClient(iBuisnessItemId, bClientNoVat, iSalesSegment, vParams.sAccClient_NoNeedVat, vParams.sAccClient_MustVat, iBranchId);
                }
                else if (vParams.eClientAcc_Mode == eClientAcc_Mode_t.EachClientGetsAccount)
                {
                    sAcc = (vParams.iAddNumberToClientId + Convert.ToInt32(_drHeader[iHeaderKey]["iClientId"].ToString())).ToString();
                }
                else if (_drHeader[iHeaderKey]["sHashClientId"].ToString().Trim().Length == 0)
                {
                    sAcc = GetAccClient(iBuisnessItemId, bClientNoVat, iSalesSegment, vParams.sAccClient_NoNeedVat, vParams.sAccClient_MustVat, iBranchId);
                }
                else
                {
                    int iHashClientId;
                    if (!int.TryParse(_drHeader[iHeaderKey]["sHashClientId"].ToString().Trim(), out iHashClientId))
                    {
                        return false;
                    }
                    sAcc = iHashClientId.ToString();
                }
                return true;
            }
            /// <summary>
            /// Same lookup for callers that cannot report failure: when TryGetClientAcc fails, the
            /// text is converted with Convert.ToInt32, which throws for that same text, so the
            /// failure surfaces as an exception.
            /// </summary>
            private string GetClientAcc(int iHeaderKey, short iBuisnessItemId, bool bClientNoVat, short iSalesSegment, short iBranchId)
            {
                string sAcc;
                if (!TryGetClientAcc(iHeaderKey, iBuisnessItemId, bClientNoVat, iSalesSegment, iBranchId, out sAcc))
                {
                    sAcc = Convert.ToInt32(_drHeader[iHeaderKey]["sHashClientId"].ToString().Trim()).ToString();
                }
                return sAcc;
            }
            /// <summary>
            /// Creates the cash-box repository on first use, so this public method also works
            /// before Fill.
            /// </summary>
            public string GetAccKupa(short iItemId, short iBranchId, short iTenderId, short iCurrency, short iCCType)
            {
                if (_AccKupa == null)
                {
                    _AccKupa = new CAccKupa(_DBInterface);
                }
                return _AccKupa.GetAccKupa(iItemId, iBranchId, iTenderId, iCurrency, iCCType);
            }
            /// <summary>
            /// Finds the general client account by item, branch, sales segment and VAT status,
            /// caching each result in _CashAccClient under a key such as "5~7~2~True". For a branch
            /// other than the item it tries the branch's segment parameter, the branch's HashAcc_0
            /// or HashAcc_1, then the item's per-branch parameter; it then tries the item's segment
            /// parameter and finally the configured default for the VAT status. The first non-empty
            /// value wins.
            /// </summary>
            public string GetAccClient(short iItemId, bool bClientNoVat, short iSalesSegment, string sAccClient_NoNeedVat, string sAccClient_MustVat, short iBranchId)
            {
                string sAcc = "";
                string sKey = String.Format("{0}~{1}~{2}~{3}", iItemId, iBranchId, iSalesSegment, bClientNoVat);
                if (_CashAccClient.ContainsKey(sKey))
                {
                    return _CashAccClient[sKey];
                }
                // Branch-level parameters are skipped when the branch is 0 or equals the item id.
                if (iItemId != iBranchId && iBranchId > 0)
                {
                    if (iSalesSegment > 0)
                    {
                        // Parameter names are built from VAT status and segment, e.g.
                        // "HashAccClient_SaleSeg_MustVat_2" for a VAT-paying client in segment 2.
                        sAcc = _DBInterface.GetParam(iBranchId, "HashAccClient_SaleSeg_" + (bClientNoVat ? "NoNeedVat" : "MustVat") + "_" + iSalesSegment.ToString());
                        if (sAcc == null)
                            sAcc = "";
                    }
                    if (sAcc.Length == 0)
                    {
                        // "0" selects the parameter for clients without VAT and "1" the one for
                        // clients that pay it.
                        sAcc = _DBInterface.GetParam(iBranchId, "HashAcc_" + (bClientNoVat ? "0" : "1"));
                        if (sAcc == null || sAcc.Length == 0)
                        {
                            sAcc = _DBInterface.GetParam(iItemId, "HashAccClient_Branch_" + (bClientNoVat ? "NoNeedVat" : "MustVat") + "_" + iBranchId.ToString());
                        }
                        if (sAcc == null)
                            sAcc = "";
                    }
                }
                if (sAcc.Length == 0)
                {
                    if (iSalesSegment > 0)
                    {
                        sAcc = _DBInterface.GetParam(iItemId, "HashAccClient_SaleSeg_" + (bClientNoVat ? "NoNeedVat" : "MustVat") + "_" + iSalesSegment.ToString());
                        if (sAcc == null)
                            sAcc = "";
                    }
                }
                if (sAcc.Length == 0)
                {
                    if (bClientNoVat)
                    {
                        sAcc = sAccClient_NoNeedVat;
                    }
                    else
                    {
                        sAcc = sAccClient_MustVat;
                    }
                }
                // An empty result is cached too, so a parameter added later is not seen by this
                // instance.
                if (!_CashAccClient.ContainsKey(sKey))
                {
                    _CashAccClient.Add(sKey, sAcc);
                }
                return sAcc;
            }
            /// <summary>
            /// Invoice ids in the order their lines were added under bAllVatInOneLine, used to find
            /// the first line of an invoice by index in lstMoveInLines.
            /// </summary>
            private List<int> lstInvoiceIds = new List<int>();

            /// <summary>
            /// Cache of GetAccClient results, kept for the life of this export object.
            /// </summary>
            private Dictionary<string, string> _CashAccClient = new Dictionary<string, string>();

            /// <summary>
            /// Returns a DataSet with one table that has a single integer column, iInvoiceType, and
            /// no rows.
            /// </summary>
            public DataSet ToDataSet()
            {
                DataSet ds = new DataSet();

                DataTable dt = new DataTable();
                ds.Tables.Add(dt);

                dt.Columns.Add("iInvoiceType", typeof(int));
                return ds;
            }
            /// <summary>
            /// Full list: every line, keeping both debit and credit slots.
            /// </summary>
            public List<wsMoveInLine> ToList_wsMoveInLine()
            {
                bool bMoveInY = false;
                return ToList_wsMoveInLine(bMoveInY);
            }
            /// <summary>
            /// Receipt and deposit lines only, with the second slots folded into the first.
            /// </summary>
            public List<wsMoveInLine> ToList_wsMoveInYLine()
            {
                bool bMoveInY = true;
                return ToList_wsMoveInLine(bMoveInY);
            }

            /// <summary>
            /// Copies lines into wsMoveInLine objects. With bMoveInY only lines with iInvoiceType 1
            /// are kept and the second debit and credit slots are folded into the first, as in
            /// MOVEINY.CSV; otherwise every line keeps both slots. Foreign amounts are copied only
            /// for non-zero currency codes. Any exception returns null rather than a partial list.
            /// </summary>
            public List<wsMoveInLine> ToList_wsMoveInLine(bool bMoveInY)
            {
                List<wsMoveInLine> res = new List<wsMoveInLine>();
                try
                {
                    wsMoveInLine oline;
                    foreach (CHash_MoveInLine line in lstMoveInLines)
                    {
                        if (bMoveInY == false || (bMoveInY && line.iInvoiceType == 1))
                        {
                            oline = new wsMoveInLine();
                            oline.sMoveType = line.sMoveType;
                            oline.sRef1 = line.sRef1;
                            oline.sRef2 = line.sRef2;
                            oline.dtRef1 = line.dtRef1;

                            oline.dtValue = line.dtValue;
                            // Currency codes 0 and 1 become "$", 2 becomes "EUR" for DOS or
                            // bArdani output and a Hebrew word otherwise, 3 a Hebrew abbreviation,
                            // and other codes the short description from CurrencyList, or empty
                            // when that lookup fails; Hebrew text is reversed when bReverseHeb is
                            // set.
                            switch (line.iCurrency)
                            {
                                case 0:
                                    oline.Currency = "$";
                                    break;
                                case 1:
                                    oline.Currency = "$";
                                    break;
                                case 2:
                                    {
                                        string sEuro = _Params.bHashDos || _Params.bArdani ? "EUR" : "אירו";
                                        oline.Currency = _Params.bReverseHeb ? CStr.ReverseHeb(sEuro) : sEuro;
                                        break;
                                    }
                                case 3:
                                    oline.Currency = _Params.bReverseHeb ? CStr.ReverseHeb("לש") : "לש";
                                    break;
                                default:
                                    string sCurrency = "";
                                    try
                                    {
                                        sCurrency = _Params.CurrencyList[line.iCurrency].sShortDesc;
                                    }
                                    catch { }
                                    oline.Currency = (_Params.bReverseHeb) ? CStr.ReverseHeb(sCurrency) : sCurrency;
                                    break;
                            }
                            oline.sDetails = line.sDetails;
                            if (bMoveInY == false)
                            {
                                oline.sAccDebit1 = line.sAccDebit1;
                                oline.sAccDebit2 = line.sAccDebit2;
                                oline.sAccCredit1 = line.sAccCredit1;
                                oline.sAccCredit2 = line.sAccCredit2;
                                oline.cAccDebit1 = line.cAccDebit1;
                                oline.cAccDebit2 = line.cAccDebit2;
                                oline.cAccCredit1 = line.cAccCredit1;
                                oline.cAccCredit2 = line.cAccCredit2;
                                if (line.iCurrency != 0)
                                {
                                    oline.cAccDebit1_Forign = line.cAccDebit1_Forign;
                                    oline.cAccDebit2_Forign = line.cAccDebit2_Forign;
                                    oline.cAccCredit1_Forign = line.cAccCredit1_Forign;
                                    oline.cAccCredit2_Forign = line.cAccCredit2_Forign;
                                }
                            }
                            else
                            {
                                oline.sAccDebit1 = line.sAccDebit1;
                                oline.sAccDebit2 = "";
                                oline.sAccCredit1 = line.sAccCredit1;
                                oline.sAccCredit2 = "";

                                // Folding example: debit1 117 with no debit2, and credit1 100 with
                                // credit2 17, becomes debit1 117 and credit1 117 with both second
                                // slots empty.
                                oline.cAccDebit1 = line.cAccDebit1 + line.cAccDebit2;
                                oline.cAccDebit2 = decimal.Zero;
                                oline.cAccCredit1 = line.cAccCredit1 + line.cAccCredit2;
                                oline.cAccCredit2 = decimal.Zero;
                                if (line.iCurrency != 0)
                                {
                                    oline.cAccDebit1_Forign = line.cAccDebit1_Forign + line.cAccDebit2_Forign;
                                    oline.cAccDebit2_Forign = decimal.Zero;
                                    oline.cAccCredit1_Forign = line.cAccCredit1_Forign + line.cAccCredit2_Forign;
                                    oline.cAccCredit2_Forign = decimal.Zero;
                                }
                            }

                            oline.dtValue3 = line.dtValue3;
                            oline.sRef3 = line.sRef3;
                            oline.dQty = line.dQty;
                            res.Add(oline);
                        }
                    }
                    return res;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            /// <summary>
            /// Builds the same summary as the MOVEINX.CSV stage of WriteToFile, with the same
            /// grouping key and sums, and returns one wsMoveInXLine per group, or null on any
            /// exception.
            /// </summary>
            public List<wsMoveInXLine> ToList_wsMoveInXLine()
            {
                List<wsMoveInXLine> res = new List<wsMoveInXLine>();
                try
                {
                    Dictionary<string, CHash_MoveInLine> lstInvs = new Dictionary<string, CHash_MoveInLine>();
                    string skey;
                    bool bValid = true;
                    CHash_MoveInLine moveInLine, moveInLineX;
                    for (int i = 0; bValid && i < lstMoveInLines.Count; i++)
                    {
                        moveInLine = (CHash_MoveInLine)lstMoveInLines[i];
                        if (moveInLine.iInvoiceType != 1)
                        {
                            // Same key as in WriteToFile: short date strings drop the time of day,
                            // and dQty below counts merged lines rather than summing quantities.
                            skey = moveInLine.sRef1 + "~" + moveInLine.sAccDebit1 + "~" + moveInLine.sAccCredit1 + "~" + moveInLine.iCurrency.ToString() + "~" + moveInLine.dtValue.ToShortDateString() + "~" + moveInLine.dtRef1.ToShortDateString() + "~" + moveInLine.iSalesSegment.ToString() + "~" + moveInLine.iEventSegment.ToString() + "~" + moveInLine.sProfitCenter;
                            if (lstInvs.ContainsKey(skey))
                            {
                                moveInLineX = lstInvs[skey];
                                moveInLineX.cAccCredit1 += (moveInLine.cAccCredit1 + moveInLine.cAccCredit2);
                                moveInLineX.cAccDebit1 += (moveInLine.cAccDebit1 + moveInLine.cAccDebit2);
                                moveInLineX.dQty += decimal.One;
                            }
                            else
                            {
                                moveInLineX = new CHash_MoveInLine(_Params);
                                moveInLineX.sMoveType = moveInLineX.sRef1 = moveInLineX.sRef2 = "";
                                moveInLineX.sRef1 = moveInLine.sRef1;
                                moveInLineX.sAccDebit1 = moveInLine.sAccDebit1;
                                moveInLineX.sAccCredit1 = moveInLine.sAccCredit1;
                                moveInLineX.dtValue = Convert.ToDateTime(moveInLine.dtValue.ToShortDateString());
                                moveInLineX.dtRef1 = Convert.ToDateTime(moveInLine.dtRef1.ToShortDateString());
                                moveInLineX.iCurrency = moveInLine.iCurrency;
                                moveInLineX.iSalesSegment = moveInLine.iSalesSegment;
                                moveInLineX.sAccSalesSegment = "0000";
                                moveInLineX.iEventSegment = moveInLine.iEventSegment;
                                moveInLineX.sProfitCenter = moveInLine.sProfitCenter;
                                moveInLineX.cAccCredit1 = (moveInLine.cAccCredit1 + moveInLine.cAccCredit2);
                                moveInLineX.cAccDebit1 = (moveInLine.cAccDebit1 + moveInLine.cAccDebit2);
                                moveInLineX.dQty = decimal.One;
                                lstInvs.Add(skey, moveInLineX);
                            }
                        }
                    }
                    wsMoveInXLine oline;
                    // Only quantity, first reference, the slot-1 amounts and accounts, both dates
                    // and the profit center are copied; currency and segments are not passed on.
                    foreach (CHash_MoveInLine oLX in lstInvs.Values)
                    {
                        oline = new wsMoveInXLine();
                        oline.dQty = oLX.dQty;
                        oline.sRef1 = oLX.sRef1;
                        oline.cAccCredit1 = oLX.cAccCredit1;
                        oline.cAccDebit1 = oLX.cAccDebit1;
                        oline.dtValue = oLX.dtValue;
                        oline.dtRef1 = oLX.dtRef1;
                        oline.sAccCredit1 = oLX.sAccCredit1;
                        oline.sAccDebit1 = oLX.sAccDebit1;
                        oline.sProfitCenter = oLX.sProfitCenter;

                        res.Add(oline);
                    }
                    return res;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
        }
    }
}
