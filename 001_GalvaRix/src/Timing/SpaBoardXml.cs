/*
 * Root shape for the XML serialization of a board. The date parts and the language map to the
 * element names set in the attributes, while the board itself serializes under its property name.
 */
using System.Xml.Serialization;
using GalvaRix.Timing;

namespace GalvaRix.Timing
{
    public class SpaBoardXml
    {
        [XmlElement(ElementName = "dtDate")]
        public string Date { get; set; }

        [XmlElement(ElementName = "iDay")]
        public string Day { get; set; }

        [XmlElement(ElementName = "iMonth")]
        public string Month { get; set; }

        [XmlElement(ElementName = "iYear")]
        public string Year { get; set; }

        [XmlElement(ElementName = "iLang")]
        public short Lang { get; set; }

        public XmlBoard XmlBoard { get; set; }
    }
}
