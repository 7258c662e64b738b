/*
 * CompleteClient declares no members, so it holds no data at all.
 */
namespace RalteRia.Data.Entity
{
    public class CompleteClient
    {
    }
}
