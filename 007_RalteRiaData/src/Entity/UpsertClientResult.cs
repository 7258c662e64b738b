/*
 * Reports an upserted client's id and the DataChangeType the upsert produced.
 */
namespace RalteRia.Data.Entity
{
    public class UpsertClientResult
    {
        public DataChangeType Type { get; set; }
        public int ClientId { get; set; }
    }
}
