/*
 * Duration declares no members and so stores no length.
 */
namespace RalteRia.Data.Entity
{
    public class Duration
    {
    }
}
