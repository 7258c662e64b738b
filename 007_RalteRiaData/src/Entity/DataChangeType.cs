/*
 * Lists four kinds of data change, numbered 0 to 3 in declaration order.
 */
namespace RalteRia.Data.Entity
{
    public enum DataChangeType
    {
        Insert,
        Update,
        Delete,
        Upsert
    }
}
