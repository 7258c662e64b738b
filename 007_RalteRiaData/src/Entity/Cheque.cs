/*
 * Holds cheque payment details for a Payment: the date, number, bank, branch and account, all
 * stored as strings.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
        public class Cheque
        {
            public string Date { get; set; }
            public string Number { get; set; }
            public string Bank { get; set; }
            public string Branch { get; set; }
            public string Acc { get; set; }
    }
}
