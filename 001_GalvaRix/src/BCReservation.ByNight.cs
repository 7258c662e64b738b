/*
 * Builds the night-by-night price breakdown of a reservation sub-item as XML and adds up its cost.
 * ByNightRooms walks the sub-item's nightly price list from its start date and appends one Night
 * element per night, using NewChildNode for every field. After each night it appends extra Night
 * rows for breakfast, lunch or dinner add-ons that fall on that date. It returns the same sub-item
 * element, now filled in, together with the summed room and meal prices.
 */
using System;
using System.Xml;
using RalteRia.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Globalization;
using Newtonsoft.Json;
using EldeTro;
using Newtonsoft.Json.Linq;

namespace GalvaRix
{
    public abstract partial class BCReservation
    {
        /// <summary>
        /// XmlSubItem is changed in place and returned. If the price list or its lst is null,
        /// nothing is appended and the total is zero.
        /// </summary>
        private Tuple<XmlElement, decimal> ByNightRooms(XmlDocument Doc, XmlElement XmlSubItem, CSubItem SubItem, string Symbol)
        {
            decimal cTotalPrice = new decimal();

            //----------
            // by night
            //----------

            if (SubItem.ResNightPriceList != null && SubItem.ResNightPriceList.lst != null)
            {
                // fDate moves forward one day per price entry, so the list order fixes the dates:
                // entry n is labelled dtStart plus n days.
                DateTime fDate = SubItem.dtStart;

                foreach (CResNightPrice rp in SubItem.ResNightPriceList.lst)
                {
                    cTotalPrice += rp.cPrice;

                    XmlElement XmlNight;

                    XmlNight = Doc.CreateElement("Night");
                    XmlSubItem.AppendChild(XmlNight);
                    DateTime tDate = fDate.AddDays(1);
                    // The start month is dropped when both days share a month. For example, 3 to 4
                    // March gives "03 - 04 March", while 31 January to 1 February gives "31
                    // January - 01 February". Month names are always in English.
                    XmlNight.AppendChild(NewChildNode(Doc, "Date", string.Format("{0} - {1}", fDate.Month == tDate.Month ? fDate.ToString("dd") : fDate.ToString("dd MMMM", new CultureInfo("en-US")), tDate.ToString("dd MMMM", new CultureInfo("en-US")))));
                    // The price is formatted with two decimals and the current culture's
                    // separator, followed by Symbol. For example, 120.5 with "€" becomes "120.50
                    // €".
                    XmlNight.AppendChild(NewChildNode(Doc, "Price", string.Format("{0} {1}", rp.cPrice.ToString("0.00"), Symbol)));
                    XmlNight.AppendChild(NewChildNode(Doc, "Adults", rp.iAdults.ToString()));
                    XmlNight.AppendChild(NewChildNode(Doc, "Children", rp.iChilds.ToString()));
                    XmlNight.AppendChild(NewChildNode(Doc, "Infants", rp.iInfants.ToString()));
                    // Board is written as the numeric value of the enum, not its name.
                    XmlNight.AppendChild(NewChildNode(Doc, "Board", Convert.ToInt16(rp.eBoardBase).ToString()));
                    XmlNight.AppendChild(NewChildNode(Doc, "Rate", (rp.sChnlRate == null ? "" : rp.sChnlRate)));

                    //---------------------------------------------
                    // by night - meals: checking for a match date.
                    //---------------------------------------------
                    foreach (CAdd iAdd in SubItem.lstAdds)
                    {
                        // Only meal add-ons take part here; other extra types fall through the
                        // switch untouched.
                        switch (iAdd.eExtraType)
                        {
                            // extra meal
                            case RalteRia.Data.Types.eExtraType_t.Breakfast:
                            case RalteRia.Data.Types.eExtraType_t.Lunch:
                            case RalteRia.Data.Types.eExtraType_t.Dinner:
                                foreach (CMealTimingLine MealLine in iAdd.lstMealsTiming)
                                {
                                    // Only the date parts are compared. The break below stops at
                                    // the first matching timing line, so each add-on adds at most
                                    // one row per night.
                                    if (fDate.Date == MealLine.dtDate.Date)
                                    {
                                        // Adults take precedence: if iAdults is 2 at 15 each, the
                                        // result is 30 and any children are not charged. With no
                                        // adults, the child count times the child price is used;
                                        // with no adults and no children, the result is 0.
                                        decimal cMealPrice = MealLine.iAdults > 0 ? iAdd.cUnitPrice_Adult * MealLine.iAdults : iAdd.cUnitPrice_Child * MealLine.iChilds;
                                        cTotalPrice += cMealPrice;

                                        // Meal rows reuse the Night element but leave every field
                                        // blank except Price and Rate. Rate holds the charged
                                        // count and the add-on description, joined by " x ".
                                        XmlNight = Doc.CreateElement("Night");
                                        XmlSubItem.AppendChild(XmlNight);
                                        XmlNight.AppendChild(NewChildNode(Doc, "Date", string.Empty));
                                        XmlNight.AppendChild(NewChildNode(Doc, "Price", string.Format("{0} {1}", cMealPrice.ToString("0.00"), Symbol)));
                                        XmlNight.AppendChild(NewChildNode(Doc, "Adults", string.Empty));
                                        XmlNight.AppendChild(NewChildNode(Doc, "Children", string.Empty));
                                        XmlNight.AppendChild(NewChildNode(Doc, "Infants", string.Empty));
                                        XmlNight.AppendChild(NewChildNode(Doc, "Board", string.Empty));
                                        XmlNight.AppendChild(NewChildNode(Doc, "Rate", string.Format("{0} x {1}", MealLine.iAdults > 0 ? MealLine.iAdults : MealLine.iChilds, iAdd.sDesc)));
                                        break;
                                    }
                                }
                                break;
                        }
                    }

                    fDate = fDate.AddDays(1);
                }
            }
            return Tuple.Create(XmlSubItem, cTotalPrice);
        }



        /// <summary>
        /// Creates a node and value (query)
        /// </summary>
        private XmlElement NewChildNode(XmlDocument Doc, string Name, string Value)
        {
            XmlText XmlText;
            XmlElement XmlChild;
            // The result is an element named Name that holds a single text node with Value; the
            // text is escaped when the document is written.
            XmlText = Doc.CreateTextNode(Value);
            XmlChild = Doc.CreateElement(Name);
            XmlChild.AppendChild(XmlText);
            return XmlChild;
        }
    }
}
