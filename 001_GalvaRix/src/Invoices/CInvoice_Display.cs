/*
 * Declares private display settings for an invoice: font size, logo path, width and placement
 * flags, language and country currency, texts for the web site, e-mail, remarks and bottom line,
 * and flags for item names, association, mixed VAT rates and discounts.
 */
using EldeTro;
using System;

namespace GalvaRix.Invoices
{
    public class CInvoice_Display
    {
        private Int32 InvoiceFontSize;
        private bool bAssociation;
        private bool bShowItemName;
        private string sWebSite;
        private bool bInvShow_EMailAdd;
        private string sEmailAdd;
        private string sSPNumberRemark;
        private string sSPNumberRemark2;
        private string sBottomLine;
        private string InvConstRemark;
        private string sLogoPath;
        private Int16 iLang;
        private Int32 iLogoWidth;
        private bool bLogoCenter;
        private bool bLogoRightTextLeft;
        private Int16 iCountryCurrency;
        private bool bHasDifferentVats;
        private bool bHasDiscounts;
    }
}
