/*
 * CalList is declared with no members and holds no data.
 */
namespace RalteRia.Data.Entity
{
    public class CalList
    {
    }
}
