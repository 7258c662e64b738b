/*
 * Holds one invoice line: price and currency, description, active flag, quantity and unit price,
 * flags for extras and no-VAT, and the item, room, reference and tax document fields that tie the
 * line to its source.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RalteRia.Data.Entity
{
    public class InvoiceLine
    {
        public decimal Price { get; set; }
        public byte Currency { get; set; }

        public string Desc { get; set; }

        public bool Active { get; set; }
        /// <summary>
        /// This key is a string here, while FrmInvoice_LineToLoad_PropertyOwner holds it as an int,
        /// so values must be converted when moving between the two types.
        /// </summary>
        public string ItemInternalKey { get; set; }
        public short Qty { get; set; }
        public decimal UnitrPrice { get; set; }
        public bool IsExtra { get; set; }
        public bool NoVat { get; set; }
        public short ItemId { get; set; }
        public byte RefType { get; set; }
        public short RoomId { get; set; }
        public int RefId { get; set; }
        public int RefId2 { get; set; }
        public byte TaxBaseDocType { get; set; }
        public byte TaxDealType { get; set; }
        public int BaseDocId { get; set; }
    }
}
