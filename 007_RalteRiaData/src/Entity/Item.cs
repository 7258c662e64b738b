/*
 * Describes one item: the head-office flag, the parent, invoice and clients item ids, description,
 * user, licence number and its branches. Branches stays null until it is assigned.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class Item
    {
        public short ItemId { get; set; }
        public bool HeadOffice { get; set; }
        public short ParentItemId { get; set; }
        public short InvoiceItemId { get; set; }
        public short ClientsItemId { get; set; }
        public string Desc { get; set; }
        public int UserId { get; set; }
        public int License { get; set; }
        public List<Branch> Branches { get; set; }
    }
}
