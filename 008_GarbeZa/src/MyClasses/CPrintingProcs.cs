using System;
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
        /// Prints a credit-card slip (the XML of GarbeZa.Forms.EZCredit): the business header,
        /// then one "name: value" line per field of the slip, then feeds and cuts.
        /// </summary>
        public static void PosPrint_CCSlip(CInfoToken _Token, CMdb _mdb, string sXml)
        {
            bool bSimulator, bNoNeedReverseHeb;
            BCMyPosPrinter _PosPrinter = CPosPrnProcs.GetPosPrinter(_Token, _mdb, out bSimulator, out bNoNeedReverseHeb);
            try
            {
                _PosPrinter.Claim(_Token.PrintSettings.sPosPrinterName, _Token.PrintSettings.iCharSet_OposOnly, _Token.PrintSettings.iLeftOffset);
                CPosPrnProcs.Print_InvoiceBusinessHeader(_PosPrinter, _Token, _Token.iInvoiceItemId, _mdb, 0, bNoNeedReverseHeb, _Token.eLang);

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(sXml);
                foreach (XmlNode node in doc.DocumentElement.SelectNodes("descendant-or-self::*[not(*)]"))
                {
                    string sText = _Token.Dictionary.Translate(node.Name, _Token.eLang) + ": " + node.InnerText;
                    _PosPrinter.PrintLine_Simple(bNoNeedReverseHeb ? sText : CStr.ReverseHeb(sText));
                }
                _PosPrinter.FeedLines(3);
                _PosPrinter.CutPaper(eCutPaper_t.FullPartial);
            }
            catch (Exception ex)
            {
                CLogger.LogErr("CPrintingProcs.PosPrint_CCSlip", ex);
            }
            finally
            {
                _PosPrinter.Release();
            }
        }
    }
}
