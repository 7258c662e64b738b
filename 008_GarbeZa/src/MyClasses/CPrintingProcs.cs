using System;
using System.Collections.Generic;
using System.Xml;
using EldeTro;
using EZdb;
using EZMisc;

namespace GarbeZa.MyClasses
{
    /// <summary>Slips printed on the station's POS printer (CPosPrnProcs picks the printer).</summary>
    public static class CPrintingProcs
    {
        /// <summary>
        /// Claims the station's printer, prints the business header of iItemId, the title (when
        /// given) and the lines, then feeds, cuts and releases it.
        /// </summary>
        private static void PosPrint(CInfoToken _Token, CMdb _mdb, short iItemId, string sTitle, List<string> lstLines, eLang_t eLang)
        {
            bool bSimulator, bNoNeedReverseHeb;
            BCMyPosPrinter _PosPrinter = CPosPrnProcs.GetPosPrinter(_Token, _mdb, out bSimulator, out bNoNeedReverseHeb);
            try
            {
                _PosPrinter.Claim(_Token.PrintSettings.sPosPrinterName, _Token.PrintSettings.iCharSet_OposOnly, _Token.PrintSettings.iLeftOffset);
                CPosPrnProcs.Print_InvoiceBusinessHeader(_PosPrinter, _Token, iItemId, _mdb, 0, bNoNeedReverseHeb, eLang);
                if (!string.IsNullOrEmpty(sTitle))
                    _PosPrinter.PrintLine_BoldDoubleSize(bNoNeedReverseHeb ? sTitle : CStr.ReverseHeb(sTitle));
                _PosPrinter.PrintLine_Simple(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());
                foreach (string sText in lstLines)
                    _PosPrinter.PrintLine_Simple(bNoNeedReverseHeb ? sText : CStr.ReverseHeb(sText));
                _PosPrinter.FeedLines(3);
                _PosPrinter.CutPaper(eCutPaper_t.FullPartial);
            }
            catch (Exception ex)
            {
                CLogger.LogErr("CPrintingProcs.PosPrint " + sTitle, ex);
            }
            finally
            {
                _PosPrinter.Release();
            }
        }

        /// <summary>"name: value" for each field of an XML document (a slip or report), its name translated.</summary>
        private static List<string> XmlLines(CInfoToken _Token, string sXml, eLang_t eLang)
        {
            List<string> lst = new List<string>();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sXml);
            foreach (XmlNode node in doc.DocumentElement.SelectNodes("descendant-or-self::*[not(*)]"))
                lst.Add(_Token.Dictionary.Translate(node.Name, eLang) + ": " + node.InnerText);
            return lst;
        }

        private static string T(CInfoToken _Token, string sKey, eLang_t eLang)
        {
            return _Token.Dictionary.Translate(sKey, eLang);
        }

        /// <summary>Prints a credit-card slip (the XML of GarbeZa.Forms.EZCredit), one line per field.</summary>
        public static void PosPrint_CCSlip(CInfoToken _Token, CMdb _mdb, string sXml)
        {
            PosPrint(_Token, _mdb, _Token.iInvoiceItemId, "", XmlLines(_Token, sXml, _Token.eLang), _Token.eLang);
        }

        /// <summary>Prints a Z report (the XML of EZInvoice.CData.sXmlRptZ), one line per field.</summary>
        public static void PosPrint_RptZ(CInfoToken _Token, CMdb _mdb, string sXml)
        {
            PosPrint(_Token, _mdb, _Token.iInvoiceItemId, T(_Token, "RptZ", _Token.eLang), XmlLines(_Token, sXml, _Token.eLang), _Token.eLang);
        }

        /// <summary>Prints a cash register's paid-out action: register, time and what was paid out.</summary>
        public static void PosPrint_PaidOut(CInfoToken _Token, CMdb _mdb, GarbeZa.CCashRegHistory_sValue1Int1String History)
        {
            eLang_t eLang = _Token.eLang;
            PosPrint(_Token, _mdb, _Token.iInvoiceItemId, T(_Token, "PaidOut", eLang), new List<string> {
                T(_Token, "cashregister", eLang) + ": " + History._iCasgRegNo,
                T(_Token, "date", eLang) + ": " + History._dtCreated.ToShortDateString() + " " + History._dtCreated.ToShortTimeString(),
                History.sData }, eLang);
        }

        /// <summary>Prints a cash register's opening (beginning of day): register, time and the opening cash.</summary>
        public static void PosPrint_BOD(CInfoToken _Token, CMdb _mdb, GarbeZa.CCashRegHistory_sValue1Int1Decimal History)
        {
            eLang_t eLang = _Token.eLang;
            PosPrint(_Token, _mdb, _Token.iInvoiceItemId, T(_Token, "Openning", eLang), new List<string> {
                T(_Token, "cashregister", eLang) + ": " + History._iCasgRegNo,
                T(_Token, "date", eLang) + ": " + History._dtCreated.ToShortDateString() + " " + History._dtCreated.ToShortTimeString(),
                T(_Token, "cash", eLang) + ": " + History.cCashAmount.ToString("N2") + " " + _Token.sCurrencySymbol }, eLang);
        }

        /// <summary>Prints the sum of a group of cash-register sales.</summary>
        public static void PosPrint_GroupSum(CInfoToken _Token, CMdb _mdb, short iInvoiceItemId, decimal cAmount, eLang_t eLang)
        {
            PosPrint(_Token, _mdb, iInvoiceItemId, T(_Token, "total", eLang), new List<string> { cAmount.ToString("N2") + " " + _Token.sCurrencySymbol }, eLang);
        }

        /// <summary>
        /// Prints the delivery slip of an extra sold at the cash register: order, client, the extra
        /// and its quantity. (004 Form1Ext's "Print_ExtraSlip" event, raised by nobody, passes the
        /// same types as client, line, name, phone, transporter and notes.)
        /// </summary>
        public static void PosPrint_ExtraSlip(CInfoToken _Token, CMdb _mdb, CItem Item, int iOrderId, int iClientId, string sClientName, string sDesc, short iQty, string sRemark, eLang_t eLang)
        {
            PosPrint(_Token, _mdb, Item.iInvoiceItemId, T(_Token, "Delivery", eLang), new List<string> {
                T(_Token, "Order", eLang) + ": " + iOrderId,
                T(_Token, "Client", eLang) + ": " + sClientName,
                iQty + " X " + sDesc,
                sRemark ?? "" }, eLang);
        }

        /// <summary>Prints the kitchen bon of the order's extras (GarbeZa.CData.xmlBon), one line per field.</summary>
        public static void PosPrint_ExtraBon(CInfoToken _Token, CMdb _mdb, CItem Item, int iClientId, int iOrderId, eOrderLineType_t eLineType, eLang_t eLang)
        {
            PosPrint(_Token, _mdb, Item.iInvoiceItemId, T(_Token, "Bon", eLang), XmlLines(_Token, GarbeZa.CData.xmlBon(_Token, _mdb, Item, iOrderId, eLang), eLang), eLang);
        }

        /// <summary>Prints the slip of a locker given to reservation line iResLineIndex.</summary>
        public static void PosPrint_Locker(CInfoToken _Token, CItem Item, CMdb _mdb, short iLockerId, int iResLineIndex)
        {
            eLang_t eLang = _Token.eLang;
            PosPrint(_Token, _mdb, Item.iInvoiceItemId, T(_Token, "Locker", eLang), new List<string> {
                T(_Token, "Locker", eLang) + ": " + iLockerId,
                T(_Token, "Reservation", eLang) + ": " + iResLineIndex }, eLang);
        }
    }
}
