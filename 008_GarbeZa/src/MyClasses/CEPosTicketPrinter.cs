/*
 * Prints flight tickets from a list of ticket records, one printed ticket for each unit of a
 * record's quantity. When the item's "sTicketZPL" parameter holds a template longer than ten
 * characters, placeholders in it are replaced with ticket values and each filled copy goes as raw
 * text through CRowPrinter. Otherwise positions, fonts and page size come from a CSS file, and
 * each copy is built as styled text lines and printed through a PrintDocument. The styled path
 * needs the call order Claim, then PrintLine per line, then Release, all sharing the _lstLines
 * buffer that the PrintPage handler reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using EldeTro;
using EZdb;
using System.Windows.Forms;
using EZMisc;
using Microsoft.PointOfService;

namespace GarbeZa.MyClasses
{
    public class CEPosTicketPrinter
    {
        /// <summary>
        /// Both are recreated on every Release call, and the PrintPage handler is attached to the
        /// new document each time.
        /// </summary>
        PrintDocument pdoc = null;
        PrintDialog dlg = null;
        private string _sPosLogicalName = "";
        /// <summary>
        /// Page width and height used until Claim overwrites them.
        /// </summary>
        private int _iPageWidth = 300;
        private int _iPageHeight = 800;
        /// <summary>
        /// Lines buffered between Claim and Release: Claim empties it, PrintLine appends, and
        /// pdoc_PrintPage draws every entry.
        /// </summary>
        private List<CTicketPrinter_String> _lstLines = new List<CTicketPrinter_String>();
        private CInfoToken _Token;
        private CMdb _mdb;
        CWebService _Service;
        private short _iItemId;
        private eLang_t _eLang;
        List<CBon_PrnFlightTicket> _lstFlightTickets; 

        /// <summary>
        /// Only stores the dependencies; no printer is opened until PrnFlightTicket runs.
        /// </summary>
        public CEPosTicketPrinter(CInfoToken Token, CMdb mdb, CWebService Service, Int16 iItemId, eLang_t eLang, List<CBon_PrnFlightTicket> lstFlightTickets)
        {
            _Token = Token;
            _mdb = mdb;
            _eLang = eLang;
            _lstFlightTickets = lstFlightTickets;
            _Service = Service;
            _iItemId = iItemId;

        }
        /// <summary>
        /// Starts a new ticket by recording the printer name and page size for the next Release and
        /// discarding lines left from the previous ticket, so every copy starts with an empty
        /// buffer.
        /// </summary>
        public void Claim(string sPosLogicalName, int iPageWidth, int iPageHeight)
        {
            _sPosLogicalName = sPosLogicalName;
            _iPageWidth = iPageWidth;
            _iPageHeight = iPageHeight;
            _lstLines.Clear();
        }
        /// <summary>
        /// Only buffers the line; nothing is drawn until Release raises the PrintPage event.
        /// </summary>
        public void PrintLine(CTicketPrinter_String Str)
        {
            _lstLines.Add(Str);
        }
        /// <summary>
        /// Builds a fresh PrintDocument from the buffered lines and the Claim settings, then prints
        /// it. When the flag file exists, a printer dialog and a preview must both be confirmed
        /// before printing, and the custom paper height starts at 820 instead of 32000. Without the
        /// file the job goes straight to the named printer with no dialog. The result is true in
        /// both cases.
        /// </summary>
        public bool Release()
        {
            bool bTest = System.IO.File.Exists(@"C:\MyFlags\NoPrint.txt");
            dlg = new System.Windows.Forms.PrintDialog();
            pdoc = new PrintDocument();
            PrinterSettings ps = new PrinterSettings();

            Font font = new Font("Courier New", 15);
            PaperSize psize = new PaperSize("Custom", 100, 200);
            psize.Height = bTest ? 820 : 32000;

            dlg.Document = pdoc;
            dlg.Document.DefaultPageSettings.PaperSize = psize;
            // The width and height given to Claim are applied to the document's paper size after
            // the custom size has been assigned.
            pdoc.DefaultPageSettings.PaperSize.Height = _iPageHeight;
            pdoc.DefaultPageSettings.PaperSize.Width = _iPageWidth;
            // Printing raises PrintPage, where the buffered lines are drawn, so the handler must
            // be attached before Print is called.
            pdoc.PrintPage += new PrintPageEventHandler(pdoc_PrintPage);
            // The printer is picked by the name passed to Claim, which PrnFlightTicket reads from
            // the "sTicketsPRN" parameter.
            dlg.PrinterSettings.PrinterName = _sPosLogicalName;
            if (bTest)
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    PrintPreviewDialog printPreviewDialog1 = new PrintPreviewDialog();
                    printPreviewDialog1.Document = pdoc;
                    if (printPreviewDialog1.ShowDialog() == DialogResult.OK)
                    {
                        pdoc.Print();
                    }
                }
            }
            else
            {
                PrintPreviewDialog t = new PrintPreviewDialog();
                t.Document = pdoc;
                pdoc.Print();
            }

            return true;
        }
        /// <summary>
        /// Draws every buffered line at its own absolute position with its own font, size, weight
        /// and colour, instead of flowing lines one below another. HasMorePages is never set, so
        /// each job prints as a single page.
        /// </summary>
        private void pdoc_PrintPage(object sender, PrintPageEventArgs e)
        {
            
            Graphics g = e.Graphics;
            var font = new Font("Courier New", 10);
            float fHeight = font.GetHeight();
            int x = 5;
            int y = 5;
            int iLineNumber = 0;
            foreach (var PrnStr in _lstLines)
            {
                int iFontSize = PrnStr.iFontSize;
                FontStyle fstyle = (PrnStr.bBold ? FontStyle.Bold : FontStyle.Regular);
                var sText = PrnStr.sText;
                x = PrnStr.iXStart;
                y = PrnStr.iYStart;
                StringFormat myStringFormat;
                // Right-to-left lines use DirectionRightToLeft, so the text is laid out in that
                // direction from the given point.
                if (PrnStr.eDirection == eDir_t.rtl)
                    myStringFormat = new System.Drawing.StringFormat(System.Drawing.StringFormatFlags.DirectionRightToLeft);
                else
                    myStringFormat = new System.Drawing.StringFormat();

                g.DrawString(PrnStr.sText, new Font(PrnStr.sFontName, PrnStr.iFontSize, fstyle), new SolidBrush(PrnStr.Clr), x, y + iLineNumber, myStringFormat);
               
            }
        }

        /// <summary>
        /// Prints every copy of every ticket in _lstFlightTickets. Each copy draws a new value from
        /// the "FlightTicketNumerator" numerator before its text is built, so the total of all iQty
        /// values decides how many numbers are used up; a ticket with iQty 0 prints nothing and
        /// takes no number.
        /// </summary>
        public void PrnFlightTicket()
        {
            string sPrinterLogicalName = _mdb.GetParam("sTicketsPRN");
            string sCssPath = _Token.sDataDir + @"Tickets.css";

            // Falls back to Hotel.css in the CSS directory when the data directory has no
            // Tickets.css.
            if (!System.IO.File.Exists(sCssPath)) sCssPath = _Token.sCssDir + @"Hotel.css";
            string sTicketZPL = _mdb.GetParam(_Token.iItemId, "sTicketZPL");
            // A template of ten characters or fewer counts as absent, and the CSS layout is used
            // instead.
            if (!string.IsNullOrEmpty(sTicketZPL) && sTicketZPL.Length > 10)
            {
                CRowPrinter rowPrinter = new CRowPrinter();
                // A single printer connection serves every copy in the template path.
                rowPrinter.OpenPrinter(sPrinterLogicalName);
                for (int i = 0; i < _lstFlightTickets.Count; i++)
                {
                    var ticket = _lstFlightTickets[i];
                    for (int j = 0; j < ticket.iQty; j++)
                    {
                        var sPrn = sTicketZPL;
                        ticket.iNumerator = CMisc.GetNextNumerator(_Token, _Service, _mdb, _iItemId, "FlightTicketNumerator", eResetNumeratorPeriod_t.DAY);
                        // The "_2" placeholders are replaced before their shorter prefixes; in the
                        // other order, replacing "TKT_Numerator" would also hit "TKT_Numerator_2"
                        // and, for numerator 17, leave "17_2" in the output.
                        sPrn = sPrn.Replace("TKT_Numerator_2", ticket.iNumerator.ToString());
                        sPrn = sPrn.Replace("TKT_Numerator", ticket.iNumerator.ToString());

                        // sTicketId is given the copy index j, so each copy of the same ticket can
                        // carry its own id.
                        sPrn = sPrn.Replace("TKT_ETicketId", ticket.sTicketId(j).ToString());
                        int _iOrderId = ticket.iInvoiceInternalKey;
                        // Internal keys above 999 keep only their last three digits, e.g. 12345
                        // gives 345; this short value is printed only when the ticket has no
                        // positive iOrderId of its own.
                        if (_iOrderId > 999)
                        {
                            int remainder;
                            Int32 quotient = Math.DivRem(_iOrderId, 1000, out remainder);
                            _iOrderId = remainder;
                        }
                        sPrn = sPrn.Replace("TKT_iOrderId_2", ticket.iOrderId>0?ticket.iOrderId.ToString():_iOrderId.ToString());
                        sPrn = sPrn.Replace("TKT_iOrderId", ticket.iOrderId > 0 ? ticket.iOrderId.ToString():_iOrderId.ToString());

                        sPrn = sPrn.Replace("TKT_Type_2", ticket.sExtraDesc);
                        sPrn = sPrn.Replace("TKT_Type", ticket.sExtraDesc);
                        // Tickets that are not copies get an empty string, so the placeholder
                        // disappears from the output.
                        sPrn = sPrn.Replace("TKT_bCopy", ticket.bCopy ? _Token.Dictionary.Translate("Copy"):"");
                        sPrn = sPrn.Replace("TKT_dtDate", ticket.dtDate.ToShortDateString());

                        sPrn = sPrn.Replace("TKT_sFullName", _lstFlightTickets[i].sFullName);
                        sPrn = sPrn.Replace("TKT_sRemark", _lstFlightTickets[i].sRemark);


                        // Each filled template goes out whole in one PrintLine call.
                        rowPrinter.PrintLine(sPrn);




                    }
                }

            }
            else
            {
                // The whole stylesheet is held in memory, and GetPairs searches it once per
                // printed element.
                var sCss = System.IO.File.ReadAllText(sCssPath);
                // Defaults for page width and height, replaced by the "width" and "height" entries
                // of the #TKT rule; "mm" is removed and the number rounded to a whole value, e.g.
                // "width:80mm" gives 80.
                int iMeasurementUnits = 500;
                int iDefinedHeight = 800;
                try
                {
                    // If no #TKT rule exists, GetPairs returns null, the foreach throws and the
                    // empty catch keeps both defaults.
                    foreach (var sLine in GetPairs(sCss, "#TKT"))
                    {
                        string[] aNvPair = sLine.Split(Convert.ToChar(":"));
                        int iSize;
                        // Names are compared exactly, so an entry with a space before its name is
                        // ignored.
                        switch (aNvPair[0])
                        {
                            case "width":
                                var sWidth = aNvPair[1];
                                sWidth = sWidth.Replace("mm", "");
                                try
                                {
                                    iSize = Convert.ToInt32(System.Convert.ToDecimal(sWidth));
                                }
                                catch
                                {
                                    // A value that cannot be parsed becomes -1 and the default
                                    // stays; any negative value is ignored the same way.
                                    iSize = -1;
                                }
                                if (iSize > -1)
                                    iMeasurementUnits = iSize;
                                break;
                            case "height":
                                var sHeight = aNvPair[1];
                                sHeight = sHeight.Replace("mm", "");
                                try
                                {
                                    iSize = Convert.ToInt32(System.Convert.ToDecimal(sHeight));
                                }
                                catch
                                {
                                    iSize = -1;
                                }
                                if (iSize > -1)
                                    iDefinedHeight = iSize;
                                break;
                        }
                    }
                }
                catch { }
                // Each copy is a separate print job: Claim clears the buffer, the lines are added,
                // and Release in the finally block prints them.
                for (int i = 0; i < _lstFlightTickets.Count; i++)
                {

                    var ticket = _lstFlightTickets[i];
                    for (int j = 0; j < ticket.iQty; j++)
                    {
                        try
                        {
                            // Claim must come first for each copy because it empties the buffer
                            // filled by the previous copy.
                            Claim(sPrinterLogicalName, iMeasurementUnits, iDefinedHeight);
                            ticket.iNumerator = CMisc.GetNextNumerator(_Token, _Service, _mdb, _iItemId, "FlightTicketNumerator", eResetNumeratorPeriod_t.DAY);
                            CTicketPrinter_String PrnStr = null;
                            string[] NvPairs;
                            PrnStr = new CTicketPrinter_String();
                            PrnStr.sText = ticket.sTicketId(j);
                            // Each text line takes its position and style from the CSS rule named
                            // after its field; without that rule the line keeps the defaults of
                            // CTicketPrinter_String.
                            NvPairs = GetPairs(sCss, "#TKT_ETicketId");
                            SetPrnStrProperties(ref PrnStr, NvPairs);
                            PrintLine(PrnStr);
                            int _iOrderId = ticket.iInvoiceInternalKey;
                            if (_iOrderId > 999)
                            {
                                int remainder;
                                Int32 quotient = Math.DivRem(_iOrderId, 1000, out remainder);
                                _iOrderId = remainder;
                            }
                            PrnStr = new CTicketPrinter_String();
                            PrnStr.sText = (ticket.iOrderId>0?ticket.iOrderId.ToString():_iOrderId.ToString());
                            NvPairs = GetPairs(sCss, "#TKT_iOrderId");
                            SetPrnStrProperties(ref PrnStr, NvPairs);
                            PrintLine(PrnStr);

                            // Order id, numerator and type are each added twice under two rules,
                            // so the same value can appear at two places on the ticket.
                            PrnStr = new CTicketPrinter_String();
                            PrnStr.sText = (ticket.iOrderId > 0 ? ticket.iOrderId.ToString() : _iOrderId.ToString());
                            NvPairs = GetPairs(sCss, "#TKT_iOrderId_2");
                            SetPrnStrProperties(ref PrnStr, NvPairs);
                            PrintLine(PrnStr);


                            PrnStr = new CTicketPrinter_String();
                            PrnStr.sText = ticket.iNumerator.ToString();
                            NvPairs = GetPairs(sCss, "#TKT_Numerator");
                            SetPrnStrProperties(ref PrnStr, NvPairs);
                            PrintLine(PrnStr);
                            PrnStr = new CTicketPrinter_String();
                            PrnStr.sText = ticket.iNumerator.ToString();
                            NvPairs = GetPairs(sCss, "#TKT_Numerator_2");
                            SetPrnStrProperties(ref PrnStr, NvPairs);
                            PrintLine(PrnStr);

                            PrnStr = new CTicketPrinter_String();
                            PrnStr.sText = ticket.sExtraDesc;
                            NvPairs = GetPairs(sCss, "#TKT_Type");
                            SetPrnStrProperties(ref PrnStr, NvPairs);
                            PrintLine(PrnStr);

                            PrnStr = new CTicketPrinter_String();
                            PrnStr.sText = ticket.sExtraDesc;
                            NvPairs = GetPairs(sCss, "#TKT_Type_2");
                            SetPrnStrProperties(ref PrnStr, NvPairs);
                            PrintLine(PrnStr);

                            // The copy marker is only added for copies, so the #TKT_bCopy rule has
                            // no effect on originals.
                            if (ticket.bCopy)
                            {
                                PrnStr = new CTicketPrinter_String();
                                PrnStr.sText = ticket.bCopy ? _Token.Dictionary.Translate("Copy"):"";
                                NvPairs = GetPairs(sCss, "#TKT_bCopy");
                                SetPrnStrProperties(ref PrnStr, NvPairs);
                                PrintLine(PrnStr);
                            }

                            PrnStr = new CTicketPrinter_String();
                            PrnStr.sText = ticket.dtDate.ToShortDateString() ;
                            NvPairs = GetPairs(sCss, "#TKT_dtDate");
                            SetPrnStrProperties(ref PrnStr, NvPairs);
                            PrintLine(PrnStr);


                            PrnStr = new CTicketPrinter_String();
                            PrnStr.sText = _lstFlightTickets[i].sFullName;
                            NvPairs = GetPairs(sCss, "#TKT_sFullName");
                            SetPrnStrProperties(ref PrnStr, NvPairs);
                            PrintLine(PrnStr);

                            PrnStr = new CTicketPrinter_String();
                            PrnStr.sText = _lstFlightTickets[i].sRemark;
                            NvPairs = GetPairs(sCss, "#TKT_sRemark");
                            SetPrnStrProperties(ref PrnStr, NvPairs);
                            PrintLine(PrnStr);


                        }
                        finally
                        {
                            // Because this runs in finally, Release also runs when building the
                            // lines throws, so the lines buffered so far for that copy are printed
                            // before the exception leaves the method.
                            Release();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Applies the "name:value" entries of one CSS rule to a line. For "left" and "top", "mm"
        /// is removed; for "font-size", "px" is removed; the result is rounded to an integer, and
        /// values that fail to parse or are negative leave the old setting, e.g. "left:-3mm" is
        /// ignored. Other names are skipped, and a null array (rule not found) changes nothing.
        /// </summary>
        private void SetPrnStrProperties(ref CTicketPrinter_String PrnStr, string[] aNvPairs)
        {
            if (aNvPairs != null)
            {
                foreach (var sLine in aNvPairs)
                {
                    // A value that contains another colon is cut there, since only aNvPair[1] is
                    // read.
                    string[] aNvPair = sLine.Split(Convert.ToChar(":"));
                    switch (aNvPair[0])
                    {
                        case "left":
                            var sWithoutMM = aNvPair[1];
                            sWithoutMM = sWithoutMM.Replace("mm", "");

                            int iStart;
                            try
                            {
                                iStart = Convert.ToInt32(System.Convert.ToDecimal(sWithoutMM));
                            }
                            catch (Exception ex)
                            {
                                iStart = -1;
                            }
                            if (iStart > -1)
                                PrnStr.iXStart = iStart;

                            break;
                        case "top":
                            var sWithoutMM2 = aNvPair[1];
                            sWithoutMM2 = sWithoutMM2.Replace("mm", "");
                            int iTop;
                            try
                            {
                                iTop = Convert.ToInt32(System.Convert.ToDecimal(sWithoutMM2));
                            }
                            catch (Exception ex)
                            {
                                iTop = -1;
                            }
                            if (iTop > -1)
                                PrnStr.iYStart = iTop;
                            break;
                        case "font-size":
                            var sWithoutMM3 = aNvPair[1];
                            sWithoutMM3 = sWithoutMM3.Replace("px", "");
                            int iFontSize;
                            try
                            {
                                iFontSize = Convert.ToInt32((Convert.ToDecimal(sWithoutMM3)));
                            }
                            catch (Exception ex)
                            {
                                iFontSize = -1;
                            }
                            try
                            {
                                if (iFontSize > -1)
                                    PrnStr.iFontSize = iFontSize;

                            }
                            catch { }


                            break;
                        case "font-weight":
                            var sw = aNvPair[1].Trim();


                            try
                            {
                                // Only the text "bold", ignoring surrounding spaces, counts.
                                // Numeric weights are treated as regular.
                                PrnStr.bBold = (sw == "bold");
                            }
                            catch { }


                            break;
                        case "color":
                            var sColor = aNvPair[1].Trim();


                            try
                            {
                                // The text is passed to Color.FromName as it is, so only colour
                                // names such as "red" are looked up.
                                PrnStr.Clr = Color.FromName(sColor);
                            }
                            catch { }
                            break;
                        case "font-family":
                            var sFontFamily = aNvPair[1].Trim();
                            try
                            {
                                PrnStr.sFontName = sFontFamily;
                            }
                            catch { }
                            break;
                        case "direction":
                            var sdir = aNvPair[1].Trim();
                            try
                            {
                                // Any value other than "rtl" sets left-to-right.
                                PrnStr.eDirection = (sdir == "rtl" ? eDir_t.rtl : eDir_t.ltr);
                            }
                            catch { }
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the entries of the rule found at the first occurrence of sCtrlName in the text:
        /// the text between the first "{" and the first "}" after it, with CR, LF and tab removed,
        /// one trailing ";" dropped, then split on ";". For "#TKT_dtDate{top:20mm;left:5mm;}" this
        /// gives "top:20mm" and "left:5mm". Returns null when the name is absent or the braces
        /// cannot be cut out.
        /// </summary>
        private string[] GetPairs(string sCss, string sCtrlName)
        {
            int iCtrlNameLocation = sCss.IndexOf(sCtrlName);

            if (iCtrlNameLocation > -1)
            {
                int iStart = sCss.IndexOf("{", iCtrlNameLocation);
                int iEnd = sCss.IndexOf("}", iCtrlNameLocation);

                string sPairs = "";
                try
                {
                    sPairs = sCss.Substring(iStart + 1, iEnd - iStart - 1);
                    sPairs = sPairs.Replace("\r", "");
                    sPairs = sPairs.Replace("\n", "");
                    sPairs = sPairs.Replace("\t", "");
                    // An empty rule makes this Substring throw, so "{}" also ends in the null
                    // result.
                    if (sPairs.Substring(sPairs.Length - 1, 1) == ";") sPairs = sPairs.Substring(0, sPairs.Length - 1);

                    return sPairs.Split(Convert.ToChar(";"));
                }
                catch
                {
                }
            }
            return null;
        }
    }
}
