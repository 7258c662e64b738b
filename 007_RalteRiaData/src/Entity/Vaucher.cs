/*
 * Holds the details kept in Payment.Vaucher, which is only a Type string.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
        public class Vaucher
        {
            public string Type { get; set; }
    }
}
