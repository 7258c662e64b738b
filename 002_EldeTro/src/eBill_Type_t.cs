/*
 * Bill kinds numbered implicitly: Regular 0, AgentBill 1, ExtraBill 2, Guest 3.
 */
namespace EldeTro
{
    public enum eBill_Type_t
    {
        Regular,
        AgentBill,
        ExtraBill,
        Guest
    }
}
