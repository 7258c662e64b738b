/*
 * Holds a remark attached to the record picked by Type and Id, sent with an item id and token.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class TableRemark
    {
        public short ItemId { get; set; }
        public string Token { get; set; }
        public short Type { get; set; }
        public int Id { get; set; }
        public string Remark { get; set; }
    }
}
