/*
 * Builds receipt-printer output for a point-of-sale station. GetPosPrinter picks a printer object
 * from the token's print settings and reports whether text needs ReverseHeb. The Print_ methods
 * then write a business header, a restaurant slip header or a simple bon through that object.
 * Callers pass the bNoNeedReverseHeb flag from GetPosPrinter into these methods, which apply
 * ReverseHeb to a text only when that flag is false. Each print method asks the printer for its
 * line width, falling back to 32 columns, and splits long names over two centred lines at word
 * boundaries. Labels come from translation lookups in the chosen language, and values come from
 * database parameters or queries.
 */
using System;

namespace GarbeZa
{
    public static class CPosPrnProcs
    {
        /// <summary>
        /// Chooses the printer implementation. A printer name of "demo", in any letter case,
        /// selects a simulator: CEPosPrinter for Epos settings and CMyPosPrinterSimulator
        /// otherwise. A real device gets CMyPosPrinter for OPOS and CEPosPrinter for anything else.
        /// Alignment is Left for the Esh language and Right for all others.
        /// </summary>
        public static EZMisc.BCMyPosPrinter GetPosPrinter(EZMisc.CInfoToken _Token, EZdb.CMdb _mdb, out bool bSimulator, out bool bNoNeedReverseHeb )
        {
            bSimulator = false;
            // Only the real OPOS branch clears this flag, so every other printer skips ReverseHeb
            // in the print methods.
            bNoNeedReverseHeb = true;
            string sPosPrinter = _Token.PrintSettings.sPosPrinterName;
            int iCharSet = _Token.PrintSettings.ePosPrinter != EZMisc.ePosPrinter_t.OPOS ? _Token.PrintSettings.iPageWidth_EposOnly : _Token.PrintSettings.iCharSet_OposOnly;

            // sPosPrinterName must not be null, because ToLower is called on it.
            bSimulator = sPosPrinter.ToLower() == "demo";
            // true.ToString() gives "True", so the parameter must hold exactly that text. The
            // resulting flag is passed only to CEPosPrinter.
            bool bNoPrint = _mdb.GetParam("bNoPrint") == true.ToString();
            EZMisc.BCMyPosPrinter _PosPrinter;
            if (bSimulator)
            {
                if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.Epos)
                {
                    _PosPrinter = new CEPosPrinter(_Token.eLang == EldeTro.eLang_t.Esh ? EZMisc.eAlign_t.Left : EZMisc.eAlign_t.Right, _Token.PrintSettings.iCharsPerLine, bNoPrint);
                }
                else
                {
                    _PosPrinter = new CMyPosPrinterSimulator(_Token.eLang == EldeTro.eLang_t.Esh ? EZMisc.eAlign_t.Left : EZMisc.eAlign_t.Right, _Token, _mdb);
                }

            }
            else
            {
                if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.OPOS)
                {
                    _PosPrinter = new CMyPosPrinter(_Token.eLang == EldeTro.eLang_t.Esh ? EZMisc.eAlign_t.Left : EZMisc.eAlign_t.Right);
                    bNoNeedReverseHeb = false;
                }
                else
                {
                    _PosPrinter = new CEPosPrinter(_Token.eLang == EldeTro.eLang_t.Esh ? EZMisc.eAlign_t.Left : EZMisc.eAlign_t.Right, _Token.PrintSettings.iCharsPerLine, bNoPrint);
                }
            }

            return _PosPrinter;
        }

        /// <summary>
        /// Convenience overload. The empty number, name and address make the full overload read all
        /// three from the database.
        /// </summary>
        public static void Print_InvoiceBusinessHeader(EZMisc.BCMyPosPrinter _PosPrinter, EZMisc.CInfoToken _Token, short iItemId, EZdb.CMdb _mdb, short _iHPIndex, bool bNoNeedReverseHeb, EldeTro.eLang_t eLang)
        {
            Print_InvoiceBusinessHeader(_PosPrinter, _Token, iItemId, _mdb, _iHPIndex, bNoNeedReverseHeb, eLang, "", "", "");
        }

        public static void Print_InvoiceBusinessHeader(EZMisc.BCMyPosPrinter _PosPrinter, EZMisc.CInfoToken _Token, short iItemId, EZdb.CMdb _mdb, short _iHPIndex, bool bNoNeedReverseHeb, EldeTro.eLang_t eLang, string sHPNumber, string sInvoiceBusinessName, string sInvoiceSelfAddress)
        {
            string sText;
            int iPageWidth = 32;
            CPosPrintLine _Line;

            try
            {
                // If the printer cannot report its width, the default of 32 columns is kept.
                iPageWidth = _PosPrinter.iRecLineChars();
            }
            catch { }

            // Name and address are looked up only when no name was passed. A passed name keeps the
            // passed address as it is.
            if (sInvoiceBusinessName == null || sInvoiceBusinessName.Length == 0)
            {
                try
                {
                    // The index is appended to the parameter key only when it is positive. For
                    // example, index 2 reads "InvoiceBusinessName2" and index 0 reads
                    // "InvoiceBusinessName". A missing value becomes an empty string.
                    sInvoiceBusinessName = _mdb.GetParam(iItemId, "InvoiceBusinessName" + (_iHPIndex > 0 ? _iHPIndex.ToString() : "")) ?? "";
                    sInvoiceSelfAddress = _mdb.GetParam(iItemId, "InvoiceSelfAddress" + (_iHPIndex > 0 ? _iHPIndex.ToString() : ""));
                    if (sInvoiceSelfAddress == null) sInvoiceSelfAddress = "";
                    sInvoiceSelfAddress = sInvoiceSelfAddress.Trim();
                }
                catch { }
            }

            if (sHPNumber == null || sHPNumber.Length == 0)
            {
                try
                {
                    // When no business number was passed, it is read from this item's Items row. A
                    // lookup error leaves it as it was passed.
                    sHPNumber = _mdb.ExecuteScaler("select sHPNumber from Items WHERE iItemId = " + iItemId.ToString());
                }
                catch { }
            }

            sText = sInvoiceBusinessName;

            // Names longer than 22 characters are printed on two double-size lines. The words are
            // halved, and an odd word count gives the extra word to the first line. For example, 5
            // words give iAIndex 2 and iBIndex 3, which the swap below turns into 3 and 2. With 4
            // words both stay at 2.
            if (sInvoiceBusinessName.Length > 22)
            {
                string[] aWords = sInvoiceBusinessName.Split(System.Convert.ToChar(" "));
                int iAIndex = aWords.Length / 2;
                int iBIndex = aWords.Length - iAIndex;

                if (iAIndex < iBIndex)
                {
                    iAIndex++;
                    iBIndex--;
                }
                sText = "";
                for (int i = 0; i < iAIndex; i++)
                {
                    if (i > 0)
                    {
                        sText += " ";
                    }
                    sText += aWords[i];
                }

                sText = bNoNeedReverseHeb ? sText : EldeTro.CStr.ReverseHeb(sText);
                _Line = new CPosPrintLine(iPageWidth);
                _Line.bBold = true;
                _Line.eAlign = EZMisc.eAlign_t.Center;
                _Line.eFontSize = EZMisc.ePosPrinterFontSize_t.Double;
                _Line.sText = sText;
                _PosPrinter.PrintLine_BoldDoubleSize(sText);

                // The first half has just been printed. sText is now rebuilt from the remaining
                // words and printed by the common code below.
                sText = "";
                for (int i = iAIndex; i < iAIndex + iBIndex; i++)
                {
                    if (i > iAIndex)
                    {
                        sText += " ";
                    }
                    sText += aWords[i];
                }

            }

            // This prints either the whole short name or the second half of a split one, in bold
            // double size.
            sText = bNoNeedReverseHeb ? sText : EldeTro.CStr.ReverseHeb(sText);
            _Line = new CPosPrintLine(iPageWidth);
            _Line.bBold = true;
            _Line.eAlign = EZMisc.eAlign_t.Center;
            _Line.eFontSize = EZMisc.ePosPrinterFontSize_t.Double;
            _Line.sText = sText;
            _PosPrinter.PrintLine_BoldDoubleSize(sText);
            // The address line is skipped when the address is empty. Addresses over 30 characters
            // are split over two bold centred lines in normal size, using the same word halving as
            // the name.
            if (sInvoiceSelfAddress.Length > 0)
            {
                _Line = new CPosPrintLine(iPageWidth);

                sText = sInvoiceSelfAddress;
                if (sInvoiceSelfAddress.Length > 30)
                {
                    string[] aWords = sInvoiceSelfAddress.Split(System.Convert.ToChar(" "));
                    int iAIndex = aWords.Length / 2;
                    int iBIndex = aWords.Length - iAIndex;

                    if (iAIndex < iBIndex)
                    {
                        iAIndex++;
                        iBIndex--;
                    }
                    sText = "";
                    for (int i = 0; i < iAIndex; i++)
                    {
                        if (i > 0)
                        {
                            sText += " ";
                        }
                        sText += aWords[i];
                    }

                    sText = bNoNeedReverseHeb ? sText : EldeTro.CStr.ReverseHeb(sText);
                    _Line = new CPosPrintLine(iPageWidth);
                    _Line.bBold = true;
                    _Line.eAlign = EZMisc.eAlign_t.Center;
                    _Line.sText = sText;
                    _PosPrinter.PrintLine(_Line);

                    sText = "";
                    for (int i = iAIndex; i < iAIndex + iBIndex; i++)
                    {
                        if (i > iAIndex)
                        {
                            sText += " ";
                        }
                        sText += aWords[i];
                    }

                }
                sText = bNoNeedReverseHeb ? sText : EldeTro.CStr.ReverseHeb(sText);
                _Line = new CPosPrintLine(iPageWidth);
                _Line.bBold = true;
                _Line.eAlign = EZMisc.eAlign_t.Center;
                _Line.sText = sText;
                _PosPrinter.PrintLine(_Line);
            }

            _Line = new CPosPrintLine(iPageWidth);
            _Line.eAlign = EZMisc.eAlign_t.Center;
            
            sText = _mdb.Translate("business No.", eLang);
            sText = bNoNeedReverseHeb ? sText : EldeTro.CStr.ReverseHeb(sText);
           
            // With Esh on an OPOS printer, the number comes before the label with a " :"
            // separator. All other cases print "label: number".
            if (eLang == EldeTro.eLang_t.Esh && _Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.OPOS)
            {
                _Line.sText = sHPNumber + " :" + sText;
            }
            else
            {
                _Line.sText = sText + ": " + sHPNumber;
            }

            _PosPrinter.PrintLine(_Line);
        }

        /// <summary>
        /// Prints the business header, then a date line, an optional cash register line and a
        /// waiter line. One CPosPrintLine is reused for these three lines, so the left or right
        /// alignment set once applies to each of them.
        /// </summary>
        public static void PrintRestaurantSlipHeader(EZMisc.BCMyPosPrinter _PosPrinter, EZMisc.CInfoToken _Token, short iItemId, EZdb.CMdb _mdb, short _iHPIndex, bool bNoNeedReverseHeb, EldeTro.eLang_t eLang, int iCashRegistrNo, CRestTable TableInfo)
        {
            string sText;
            int iPageWidth = 32;
            CPosPrintLine _Line;

            try
            {
                iPageWidth = _PosPrinter.iRecLineChars();
            }
            catch { }


            Print_InvoiceBusinessHeader(_PosPrinter, _Token, iItemId, _mdb, _iHPIndex, bNoNeedReverseHeb, eLang);

            //Date
            _Line = new CPosPrintLine(iPageWidth);
            _Line.eAlign = eLang == EldeTro.eLang_t.Esh ? EZMisc.eAlign_t.Left : EZMisc.eAlign_t.Right;
            sText = _mdb.Translate("date", eLang);
            sText = bNoNeedReverseHeb ? sText : EldeTro.CStr.ReverseHeb(sText);
            // Epos printers get one Reg line of the form "label: value". Other printers get a
            // TotalList line with the label in sDesc and the value in sDesc2. The cash register
            // and waiter lines use the same split.
            if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.Epos)
            {
                _Line.eLineType = EldeTro.eLineType_t.Reg;
                _Line.sDesc = sText + ": " + EldeTro.dt.Now().ToShortDateString() + " " + EldeTro.dt.Now().ToShortTimeString(); 
            }
            else
            {
                _Line.eLineType = EldeTro.eLineType_t.TotalList;
                _Line.sDesc = sText;
                _Line.sDesc2 = EldeTro.dt.Now().ToShortDateString() + " " + EldeTro.dt.Now().ToShortTimeString();
            }
            _PosPrinter.PrintLine(_Line);


            //Cash register
            if (iCashRegistrNo > 0)
            {
                // This block runs only for a positive register number. The label joins the
                // "cashregister" and "No." translations with a space.
                sText = _mdb.Translate("cashregister", eLang) + " " + _mdb.Translate("No.", eLang);
                sText = bNoNeedReverseHeb ? sText : EldeTro.CStr.ReverseHeb(sText);
                if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.Epos)
                {
                    _Line.eLineType = EldeTro.eLineType_t.Reg;
                    _Line.sDesc = sText + ": " + iCashRegistrNo.ToString();
                }
                else
                {
                    _Line.eLineType = EldeTro.eLineType_t.TotalList;
                    _Line.sDesc = sText;
                    _Line.sDesc2 = iCashRegistrNo.ToString();
                }
                _PosPrinter.PrintLine(_Line);
            }

            //Waiter
 
            int iWaiterId = 0;
            string sWaiterName = "";
            try
            {
                // If the table's waiter id cannot be read or converted, it stays at 0, and the
                // translated "admin" text is then used as the name.
                iWaiterId = System.Convert.ToInt32(TableInfo.Table_Info.iWaiterId);
            }
            catch { } //Just ignore
            string sCmd;
            if (iWaiterId > 0)
            {
                // Looks up the waiter's name for this item, with both ids formatted into the query
                // text.
                sCmd = @"select sName as sFullName from ServiceWorkers where iItemId = {0} and iWorkerId = {1}";
                sCmd = string.Format(sCmd, iItemId, iWaiterId);
                sWaiterName = _mdb.ExecuteScaler(sCmd);
            }
            else
            {
                sWaiterName = _mdb.Translate("admin", eLang);
            }

            sText = _mdb.Translate("Waiter", eLang);
            sText = bNoNeedReverseHeb ? sText : EldeTro.CStr.ReverseHeb(sText);
            if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.Epos)
            {
                _Line.eLineType = EldeTro.eLineType_t.Reg;
                _Line.sDesc = sText + ": " + sWaiterName;
            }
            else
            {
                _Line.eLineType = EldeTro.eLineType_t.TotalList;
                _Line.sDesc = sText;
                // In the TotalList layout the waiter name also goes through ReverseHeb when
                // needed. The Epos layout appends the name unchanged.
                sText = sWaiterName;
                sText = bNoNeedReverseHeb ? sText : EldeTro.CStr.ReverseHeb(sText);
                _Line.sDesc2 = sText;
            }
            _PosPrinter.PrintLine(_Line);


        }

        /// <summary>
        /// Prints a simple bon in this order: business name, an optional copy marker, the extra
        /// description, the quantity, the bon number, and the current date and time. One line is
        /// fed before it and two after.
        /// </summary>
        public static void Print_SimpleBon(EZMisc.BCMyPosPrinter _PosPrinter, EZMisc.CInfoToken _Token, bool bNoNeedReverseHeb, EldeTro.eLang_t eLang, TBon_PrnSimple Bon, bool bCopy)
        {
            string sText;
            int iPageWidth = 32;
            CPosPrintLine _Line;

            try
            {
                iPageWidth = _PosPrinter.iRecLineChars();
            }
            catch { }

            _PosPrinter.FeedLines(1);
            sText = Bon.sBusinessName; 

            // Names over 22 characters are split over two lines by the same rule as the invoice
            // header.
            if (Bon.sBusinessName.Length > 22)
            {
                string[] aWords = Bon.sBusinessName.Split(System.Convert.ToChar(" "));
                int iAIndex = aWords.Length / 2;
                int iBIndex = aWords.Length - iAIndex;

                if (iAIndex < iBIndex)
                {
                    iAIndex++;
                    iBIndex--;
                }
                sText = "";
                for (int i = 0; i < iAIndex; i++)
                {
                    if (i > 0)
                    {
                        sText += " ";
                    }
                    sText += aWords[i];
                }

                sText = bNoNeedReverseHeb ? sText : EldeTro.CStr.ReverseHeb(sText);
                _Line = new CPosPrintLine(iPageWidth);
                _Line.bBold = true;
                _Line.eAlign = EZMisc.eAlign_t.Center;
                _Line.eFontSize = EZMisc.ePosPrinterFontSize_t.Double;
                _Line.sText = sText;
                _PosPrinter.PrintLine_BoldDoubleSize(sText);

                sText = "";
                for (int i = iAIndex; i < iAIndex + iBIndex; i++)
                {
                    if (i > iAIndex)
                    {
                        sText += " ";
                    }
                    sText += aWords[i];
                }

            }

            sText = bNoNeedReverseHeb ? sText : EldeTro.CStr.ReverseHeb(sText);
            _Line = new CPosPrintLine(iPageWidth);
            _Line.bBold = true;
            _Line.eAlign = EZMisc.eAlign_t.Center;
            _Line.eFontSize = EZMisc.ePosPrinterFontSize_t.Double;
            _Line.sText = sText;
            _PosPrinter.PrintLine_BoldDoubleSize(sText);

            // Prints a bare newline as a blank separator line.
            _PosPrinter.PrintLine_Simple("\n");

            //Copy/Original

            _Line = new CPosPrintLine(iPageWidth);
            // From here on a single CPosPrintLine is reused, so bold and font size settings carry
            // over until they are changed.
            _Line.eAlign = eLang == EldeTro.eLang_t.Esh ? EZMisc.eAlign_t.Left : EZMisc.eAlign_t.Right;

            // A copy is marked with a bold Reg line "***text***", using the dictionary's "Copy"
            // entry, followed by a blank line.
            if (bCopy)
            {
                // add copy to print

                sText = _Token.Dictionary.Translate("Copy", eLang);
                _Line.bBold = true;
                sText = bNoNeedReverseHeb ? sText : EldeTro.CStr.ReverseHeb(sText);
                _Line.eLineType = EldeTro.eLineType_t.Reg;
                _Line.sDesc = "***" + sText + "***";
                _PosPrinter.PrintLine(_Line);
                _PosPrinter.PrintLine_Simple("\n");
            }

            sText = Bon.sExtraDesc;


            // Extra descriptions over 22 characters are split into two bold double-size lines by
            // the same halving rule. Each half is sent in the printer-type layout, with an empty
            // sDesc2 on non-Epos printers.
            if (sText.Length > 22)
            {
                string[] aWords = sText.Split(System.Convert.ToChar(" "));
                int iAIndex = aWords.Length / 2;
                int iBIndex = aWords.Length - iAIndex;

                if (iAIndex < iBIndex)
                {
                    iAIndex++;
                    iBIndex--;
                }
                sText = "";
                for (int i = 0; i < iAIndex; i++)
                {
                    if (i > 0)
                    {
                        sText += " ";
                    }
                    sText += aWords[i];
                }

                _Line.bBold = true;
                _Line.eFontSize = EZMisc.ePosPrinterFontSize_t.Double;

                sText = bNoNeedReverseHeb ? sText : EldeTro.CStr.ReverseHeb(sText);
                if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.Epos)
                {
                    _Line.eLineType = EldeTro.eLineType_t.Reg;
                    _Line.sDesc = sText;
                }
                else
                {
                    _Line.eLineType = EldeTro.eLineType_t.TotalList;
                    _Line.sDesc = sText;
                    _Line.sDesc2 = "";
                }
                _PosPrinter.PrintLine(_Line);

                sText = "";
                for (int i = iAIndex; i < iAIndex + iBIndex; i++)
                {
                    if (i > iAIndex)
                    {
                        sText += " ";
                    }
                    sText += aWords[i];
                }

            }

            _Line.bBold = true;
            _Line.eFontSize = EZMisc.ePosPrinterFontSize_t.Double;

            sText = bNoNeedReverseHeb ? sText : EldeTro.CStr.ReverseHeb(sText);
            if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.Epos)
            {
                _Line.eLineType = EldeTro.eLineType_t.Reg;
                _Line.sDesc = sText;
            }
            else
            {
                _Line.eLineType = EldeTro.eLineType_t.TotalList;
                _Line.sDesc = sText;
                _Line.sDesc2 = "";
            }
            _PosPrinter.PrintLine(_Line);

            // The quantity line uses the dictionary's "Qty" entry. For example, iQty 3 gives "Qty:
            // 3" before translation and ReverseHeb.
            sText = _Token.Dictionary.Translate("Qty", eLang) + ": " + Bon.iQty.ToString();

            _Line.bBold = true;
            _Line.eFontSize = EZMisc.ePosPrinterFontSize_t.Double;

            sText = bNoNeedReverseHeb ? sText : EldeTro.CStr.ReverseHeb(sText);
            if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.Epos)
            {
                _Line.eLineType = EldeTro.eLineType_t.Reg;
                _Line.sDesc = sText;
            }
            else
            {
                _Line.eLineType = EldeTro.eLineType_t.TotalList;
                _Line.sDesc = sText;
                _Line.sDesc2 = "";
            }
            _PosPrinter.PrintLine(_Line);

            _PosPrinter.PrintLine_Simple("\n");

            // Only bBold is cleared here. The Double font size set for the quantity stays on the
            // shared line for the bon number and date lines.
            _Line.bBold = false;
            //Bon No.

            sText = _Token.Dictionary.Translate("Bon", eLang) + " " + _Token.Dictionary.Translate("No.", eLang);
            sText = bNoNeedReverseHeb ? sText : EldeTro.CStr.ReverseHeb(sText);
            // The bon number follows the same Epos or TotalList layout as the header lines.
            if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.Epos)
            {
                _Line.eLineType = EldeTro.eLineType_t.Reg;
                _Line.sDesc = sText + ": " + Bon.sBonNumber;
            }
            else
            {
                _Line.eLineType = EldeTro.eLineType_t.TotalList;
                _Line.sDesc = sText;
                _Line.sDesc2 = Bon.sBonNumber;
            }
            _PosPrinter.PrintLine(_Line);

            //Date/Time

            sText = System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToString("HH:mm");
            
            // The date and time come from System.DateTime.Now with a 24-hour HH:mm time. The
            // restaurant header instead uses EldeTro.dt.Now and the short time format.
            _Line.bBold = false;

            sText = bNoNeedReverseHeb ? sText : EldeTro.CStr.ReverseHeb(sText);
            if (_Token.PrintSettings.ePosPrinter == EZMisc.ePosPrinter_t.Epos)
            {
                _Line.eLineType = EldeTro.eLineType_t.Reg;
                _Line.sDesc = sText;
            }
            else
            {
                _Line.eLineType = EldeTro.eLineType_t.TotalList;
                _Line.sDesc = sText;
                _Line.sDesc2 = "";
            }
            _PosPrinter.PrintLine(_Line);

            // Two extra lines are fed after the bon.
            _PosPrinter.FeedLines(2);

        }
    }
}
