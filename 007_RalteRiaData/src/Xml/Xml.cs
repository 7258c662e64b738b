/*
 * XmlSerializer mapping for a currency document: a CURRENCIES root holding LAST_UPDATE text and
 * repeated CURRENCY elements, each read into a Currency.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RalteRia.Data.Xml {
    [XmlRoot("CURRENCIES")]
    public class Currencies
    {
        [XmlElement("LAST_UPDATE")]
        public string LastUpdate;

        [XmlElement("CURRENCY")]
        public List<Currency> List { get; set; }
    }


    public class Currency
    {
        [XmlElement("NAME")]
        public string Name { get; set; }

        [XmlElement("UNIT")]
        public string Unit { get; set; }

        [XmlElement("CURRENCYCODE")]
        public string Code { get; set; }

        [XmlElement("COUNTRY")]
        public string Country { get; set; }

        /// <summary>
        /// Rate and Change stay as text; converting them to numbers is left to callers.
        /// </summary>
        [XmlElement("RATE")]
        public string Rate { get; set; }

        [XmlElement("CHANGE")]
        public string Change { get; set; }

    }
}
