/*
 * Agent has no members; an instance carries nothing beyond its type.
 */
namespace RalteRia.Data.Entity
{
    public class Agent
    {
    }
}
