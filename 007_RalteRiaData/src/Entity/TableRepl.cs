/*
 * Holds one item id with a type string.
 */
namespace RalteRia.Data.Entity
{
    public class TableRepl
    {
        public short ItemId { get; set; }
        public string Type { get; set; }
    }
}
