/*
 * Holds one item's status id and description, together with a token and a table name.
 */
namespace RalteRia.Data.Entity
{
    public class TableStatus
    {
        public short ItemId { get; set; }
        public byte StatusId { get; set; }
        public string Desc { get; set; }
        public string Token { get; set; }
        public string Table { get; set; }
    }
}
