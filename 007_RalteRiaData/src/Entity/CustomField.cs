/*
 * Declares CustomField without members, so it carries no values.
 */
namespace RalteRia.Data.Entity
{
    public class CustomField
    {
    }
}
