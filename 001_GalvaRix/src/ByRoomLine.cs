/*
 * Turns one printable line of a reservation confirmation into XML. Xsl adds a Line element to
 * RootNode and fills it with one child element per field, always in the same order. Flags are
 * written as 1 or 0 and enums as their integer values. Money is written as N2 text, with special
 * handling for -999, zero and coupon codes. A grand-total line also copies its formatted price and
 * currency symbol into OrderNode as sTotal. Xsl does not serialize lstSubLines.
 */
using EldeTro;
using System.Collections.Generic;
using System.Xml;

namespace GalvaRix
{
    public class ByRoomLine
    {
        public string sDesc = "";
        public List<ByRoomLine> lstSubLines = new List<ByRoomLine>();
        public string sDescDate = "";
        public string sDescTime = "";
        public string sDate = "";
        public eResConfLineType_t eLineType;
        /// <summary>
        /// -999 is the default for the quantity, prices, discount and currency, and Xsl writes it
        /// as the plain text -999 instead of formatting it.
        /// </summary>
        public short iQty = -999;
        public decimal cUnitPrice = -999m;
        /// <summary>
        /// Unlike the other prices, this one starts at 0 and is always written with N2, so an unset
        /// value prints as 0.00.
        /// </summary>
        public decimal cUnitPrice_AfterDiscount = 0;
        /// <summary>
        /// Besides -999, Xsl replaces two other cPrice codes with translated text: -888 and -777.
        /// </summary>
        public decimal cPrice = -999m;
        public decimal cDiscount = -999m;
        public short iCurrency = -999;
        public bool bTotal;
        public bool bGrandTotal;
        public bool bBold;
        public eFontSize_t eFontSize = eFontSize_t.Medium;
        public bool bUpperDevideLine;
        public bool bLineDevider;
        public bool bPic;
        public bool bRoom;
        public bool bAdd;
        public bool bSmoking;
        public bool bDiscountPercent;
        public string sImage = "";

        /// <summary>
        /// xmlDoc creates every node. RootNode receives the Line element, and OrderNode receives
        /// sTotal only when bGrandTotal is set. _DBInterface supplies translations and currency
        /// symbols, and eLang is passed to Translate as a short.
        /// </summary>
        public void Xsl(ref XmlDocument xmlDoc, ref XmlElement RootNode, BCDBInterface _DBInterface, eLang_t eLang, ref XmlElement OrderNode)
        {
            XmlElement xmlElem;
            XmlElement xmlElem1;

            xmlElem1 = xmlDoc.CreateElement("Line");
            RootNode.AppendChild(xmlElem1);

            xmlElem = xmlDoc.CreateElement("bRoom"); //48
            XmlText xmlText = xmlDoc.CreateTextNode((bRoom ? "1" : "0"));
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("bAdd"); //48
            xmlText = xmlDoc.CreateTextNode((bAdd ? "1" : "0"));
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("eLineType"); //48
            xmlText = xmlDoc.CreateTextNode(((int)eLineType).ToString());
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("sDesc"); //48
            xmlText = xmlDoc.CreateTextNode(sDesc);
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("sDescDate"); //48
            xmlText = xmlDoc.CreateTextNode(sDescDate);
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("sDescTime"); //48
            xmlText = xmlDoc.CreateTextNode(sDescTime);
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("iQty"); //48
            xmlText = xmlDoc.CreateTextNode(iQty.ToString());
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("cUnitPrice"); //48
            // Example: -999 gives -999, 0 gives an empty element, and 1234.5 gives 1,234.50 under
            // a culture that groups with commas, because N2 follows the current culture.
            string str = cUnitPrice == -999m
                ? cUnitPrice.ToString()
                : (cUnitPrice == 0
                    ? ""
                    : cUnitPrice.ToString("N2"));
            xmlText = xmlDoc.CreateTextNode(str);
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("cUnitPrice_AfterDiscount");
            xmlText = xmlDoc.CreateTextNode(cUnitPrice_AfterDiscount.ToString("N2"));
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("cDiscount"); //48
            xmlText = xmlDoc.CreateTextNode(cDiscount == -999
                ? cDiscount.ToString()
                : cDiscount.ToString("N2"));
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("bDiscount"); //48
            // bDiscount is 1 only for a positive discount; the -999 default and 0 both give 0.
            xmlText = xmlDoc.CreateTextNode(cDiscount > 0 ? 1.ToString() : 0.ToString());
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("cPrice"); //48 ,"בחינם","-999" 
            var strBuf = "";
            // Trace: -999 stays -999, -888 becomes the translation of Coupon, and -777 becomes the
            // Coupon and Agent translations joined by " - ". 0 gives empty text and any other
            // value is N2. strBuf is reused for sTotal below.
            strBuf = cPrice == -999
                ? cPrice.ToString()
                : (cPrice == -888
                    ? _DBInterface.Translate("Coupon", (short)eLang)
                    : (cPrice == -777
                        ? string.Concat(_DBInterface.Translate("Coupon", (short)eLang), " - ", _DBInterface.Translate("Agent", (short)eLang))
                        : (cPrice == 0
                            ? ""
                            : cPrice.ToString("N2"))));
            xmlText = xmlDoc.CreateTextNode(strBuf);
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            // sTotal goes under OrderNode, not the Line element, and reuses strBuf, so a grand
            // total of 0 yields a space followed by the symbol.
            if (bGrandTotal)
            {
                xmlElem = xmlDoc.CreateElement("sTotal");
                xmlText = xmlDoc.CreateTextNode(string.Format(
                    "{0} {1}", strBuf, _DBInterface.GetCurrencySymbol(iCurrency)));
                xmlElem.AppendChild(xmlText);
                OrderNode.AppendChild(xmlElem);
            }

            xmlElem = xmlDoc.CreateElement("iCurrency"); //48
            xmlText = xmlDoc.CreateTextNode(iCurrency.ToString());
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("sCurrencySymbol"); //48
            // For a price of 0 the symbol is empty too, so price and symbol stay blank together.
            xmlText = xmlDoc.CreateTextNode(cPrice == 0
                ? ""
                : _DBInterface.GetCurrencySymbol(iCurrency));
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("eFontSize"); //48
            xmlText = xmlDoc.CreateTextNode(((int)eFontSize).ToString());
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("bTotal"); //48
            xmlText = xmlDoc.CreateTextNode((bTotal ? "1" : "0"));
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("bGrandTotal"); //48
            xmlText = xmlDoc.CreateTextNode((bGrandTotal ? "1" : "0"));
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("bBold"); //48
            xmlText = xmlDoc.CreateTextNode((bBold ? "1" : "0"));
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("sDate"); //48
            // An empty date is written as -999, matching the numeric fields' default.
            xmlText = xmlDoc.CreateTextNode(sDate.Length == 0
                ? "-999"
                : sDate);
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("bUpperDevideLine"); //48
            xmlText = xmlDoc.CreateTextNode((bUpperDevideLine ? "1" : "0"));
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("bPic"); //48
            xmlText = xmlDoc.CreateTextNode((bPic ? "1" : "0"));
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("sImage"); //48
            xmlText = xmlDoc.CreateTextNode(sImage);
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("bLineDevider"); //48
            xmlText = xmlDoc.CreateTextNode((bLineDevider ? "1" : "0"));
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("bSmoking"); //48
            xmlText = xmlDoc.CreateTextNode((bSmoking ? "1" : "0"));
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            xmlElem = xmlDoc.CreateElement("bDiscountPercent"); //48
            xmlText = xmlDoc.CreateTextNode((bDiscountPercent ? "1" : "0"));
            xmlElem.AppendChild(xmlText);
            xmlElem1.AppendChild(xmlElem);

            // sFee formats cPrice directly with N2 and skips the -999, -888, -777 and 0 handling
            // used for the cPrice element.
            if (bAdd)
            {
                xmlElem = xmlDoc.CreateElement("sFee");
                xmlText = xmlDoc.CreateTextNode(
                    string.Format("{0} {1}", cPrice.ToString("N2"), _DBInterface.GetCurrencySymbol(iCurrency)));
                xmlElem.AppendChild(xmlText);
                xmlElem1.AppendChild(xmlElem);
            }
        }
    }
}
