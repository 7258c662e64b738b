/*
 * Agent kinds numbered implicitly from none = 0 to Pickup = 9, so reordering them changes the
 * numbers.
 */
namespace EldeTro
{
    public enum eAgentType_t
    {
        none,
        Paying,
        Percent,
        TravelAgnet,
        Offsiter,
        SmSupplier,
        Client,
        Broker,
        Fixed,
        Pickup
    }
}
