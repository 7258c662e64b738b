/*
 * Adjusts a unit price for VAT using the extra's flags, the price list's VAT mode and the settings
 * in CfrmOrderParams. When no saved client is chosen, it reads the page's chkbNoVat box.
 */
namespace GarbeZa
{
    using System.Windows.Forms;
    
    using EldeTro;


    public class COrderProcs
    {
        WebBrowser _webBrowser1;
        CfrmOrderParams _Params;

        public COrderProcs(WebBrowser webBrowser1, CfrmOrderParams Params)
        {
            _webBrowser1 = webBrowser1;
            _Params = Params;
        }
        /// <summary>
        /// Returns a_cUnitPrice unchanged unless VAT must be removed or added. Both changes are
        /// rounded to 2 places by decimal.Round, which rounds halves to even.
        /// </summary>
        public decimal ManipulateVatPrice(short iItemId, bool bClient_VatFree, decimal a_cUnitPrice, bool bExtra_TuristNoVat, bool bExtra_VatFree, decimal cVat, eExtraPriceListIncVat_e eExtrasPriceListIncVat)
        {
            decimal cUnitPrice = a_cUnitPrice;

            if (!bExtra_VatFree)
            {
                // No change when a tourist-exempt extra from a VAT-inclusive list goes to a
                // VAT-free client and bLet_Hotel_Make_profit_from_Turist_Vat is set. ByContext
                // lists are never changed.
                if (!(bExtra_TuristNoVat && bClient_VatFree && eExtrasPriceListIncVat == eExtraPriceListIncVat_e.IncVat && _Params.bLet_Hotel_Make_profit_from_Turist_Vat))
                {
                    if (eExtrasPriceListIncVat == eExtraPriceListIncVat_e.ByContext)
                    {
                    }
                    else if (eExtrasPriceListIncVat == eExtraPriceListIncVat_e.IncVat)
                    {
                        if (_Params.bPriceWithNoVat)
                        {
                            // Removes VAT: with cVat 17, 117 becomes 117 / 1.17 = 100.00.
                            cUnitPrice = decimal.Round(a_cUnitPrice / (decimal.One + cVat / 100), 2);
                        }
                    }
                    else if (eExtrasPriceListIncVat == eExtraPriceListIncVat_e.NotIncVat && !_Params.bPriceWithNoVat)
                    {
                        bool bNoVat = false;
                        // A saved client (id above 0) decides by its own flag; otherwise the
                        // checkbox's checked attribute is compared with "True".
                        if (_Params.Client != null && _Params.Client.iClientId > 0)
                        {
                            bNoVat = _Params.Client.bNoVat;
                        }
                        else
                        {
                            bNoVat = _webBrowser1.Document.GetElementById("chkbNoVat").GetAttribute("checked") == true.ToString();
                        }

                        if (!(bExtra_TuristNoVat && bNoVat))
                        {
                            // Adds VAT: with cVat 17, 100 becomes 117.00. This is skipped when the
                            // extra is tourist-exempt and the client pays no VAT.
                            cUnitPrice = decimal.Round(a_cUnitPrice * (decimal.One + cVat / 100), 2);
                        }
                    }
                }
            }
            return cUnitPrice;
        }
    }
}
