/*
 * Advertiser is declared here without any fields, properties or methods.
 */
namespace RalteRia.Data.Entity
{
    public class Advertiser
    {
    }
}
