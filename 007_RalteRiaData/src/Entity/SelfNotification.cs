/*
 * Holds a notification for an order: the item and order ids, a URL, the try count as a byte, and a
 * type string.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class SelfNotification
    {
        public short ItemId { get; set; }
        public int OrderId { get; set; }
        public string Url { get; set; }
        public byte Tries { get; set; }
        public string Type { get; set; }
    }
}
