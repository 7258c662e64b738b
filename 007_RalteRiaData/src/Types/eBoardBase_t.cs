/*
 * Lists board bases with NotSet as 0, the default, followed by RO, BB, HB and FB as 1 to 4.
 */
namespace RalteRia.Data.Types
{
    public enum eBoardBase_t
    {
        NotSet, RO, BB, HB, FB
    }
}
