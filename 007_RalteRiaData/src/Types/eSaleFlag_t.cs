/*
 * Sale flags are powers of two from 2 to 8, so they combine bitwise. Value 1 is unassigned and
 * None is 0.
 */
namespace RalteRia.Data.Types
{
    public enum eSaleFlag_t
    {
        None = 0,
        children_free = 2,
        Second_child_free = 4,
        Third_child_free = 8
    }
}
